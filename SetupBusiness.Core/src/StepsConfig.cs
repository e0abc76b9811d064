namespace SetupBusiness.Core
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using System.Xml.Linq;

    #endregion

    /// <summary>
    /// Structure for product wizard steps.
    /// </summary>
    public class StepsConfig
    {
        #region Properties

        public IProductOperations ProductOperations { get; set; }

        public Collection<Step> StepList { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates the <see cref="StepsConfig"/> class.
        /// </summary>
        /// <param name="resourcesConfig">Resources XML collection.</param>
        /// <param name="modulesConfig">Modules XML collection.</param>
        /// <param name="brandingConfig">Branding settings.</param>
        /// <param name="dynamicResourcesConfig">Dynamic resources.</param>
        /// <param name="updateMode">If update indication.</param>
        /// <param name="dcenterManager">Deployment Center manager (if exits).</param>
        /// <param name="dccManager">Deployment Center Client manager (if exits).</param>
        /// <param name="log">The log.</param>
        /// <exception cref="System.ArgumentNullException">resourcesConfig argument is null. </exception>
        /// <exception cref="System.ArgumentNullException">modulesConfig argument is null. </exception>
        /// <exception cref="System.ArgumentNullException">log argument is null. </exception>
        public StepsConfig(XContainer resourcesConfig, XElement modulesConfig, BrandingConfig brandingConfig, DynamicResourcesConfig dynamicResourcesConfig, bool updateMode, DeploymentCenterManager dcenterManager, DeploymentCenterClientManager dccManager, Logger log)
        {
            if (resourcesConfig == null)
            {
                throw new ArgumentNullException("resourcesConfig");
            }
            if (modulesConfig == null)
            {
                throw new ArgumentNullException("modulesConfig");
            }
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            this.StepList = new Collection<Step>();

            // Plugin assemblies are resolved relative to the folder of this assembly, not the
            // working directory.
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // product operations
            string productOperationsAssembly = modulesConfig.Attribute("pluginAssembly").Value;
            // Both attributes must exist on the modules element, even if empty; a missing one
            // throws. When either one is empty, no plugin is loaded and ProductOperations stays
            // null.
            string productOperationsType = modulesConfig.Attribute("pluginType").Value;

            // Try to load the product operations implementation (check for null or empty to skip plugin load)
            if (!string.IsNullOrEmpty(productOperationsAssembly) && !string.IsNullOrEmpty(productOperationsType))
            {
                // A failure in loading, type lookup, construction or the cast is only logged, and
                // ProductOperations is left null, so steps receive null in that case.
                try
                {
                    this.ProductOperations = (IProductOperations)Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(assemblyFolder, productOperationsAssembly)).GetType(productOperationsType));
                    this.ProductOperations.Log = log;
                }
                catch (Exception ex)
                {
                    log.LogError(string.Format(CultureInfo.InvariantCulture, "Erro ao criar o objecto {0}: {1} | {2}", productOperationsType, ex.Message, ex.StackTrace));
                }
            }

            // Wizard steps.
            foreach (XElement element in resourcesConfig.Descendants())
            {
                // Type string representing a type that implements IWizardStep interface and
                // that the engine will seek and instantiate as a User Control.
                // e.g: SetupBusiness.Basic.Installer.Setup.Step.ChooseLocation
                string controlTypeName = XmlHelper.GetXmlAttribute(element, "type", string.Empty);

                // User Control instance
                IWizardStep userControlTypeInstance = null;

                // Check if using a custom control from an external file
                string controlAssemblyFile = XmlHelper.GetXmlAttribute(element, "controlAssembly", string.Empty);
                // Without a controlAssembly attribute, the type is searched in the calling
                // assembly. An unknown type name is skipped silently and no step is added.
                if (string.IsNullOrEmpty(controlAssemblyFile))
                {
                    // NOTE: We know that our key assembly is this one so we assume that the
                    // default IWizardStep implementations are on the same assembly.
                    if ((from Type type in Assembly.GetCallingAssembly().GetTypes()
                         where type.FullName.Equals(controlTypeName, StringComparison.OrdinalIgnoreCase)
                         select type).FirstOrDefault() != null)
                    {
                        // Create a instance of our step
                        Type controlType = Assembly.GetCallingAssembly().GetType(controlTypeName, false, true);
                        userControlTypeInstance = (IWizardStep)Activator.CreateInstance(controlType);
                    }
                }
                else
                {
                    // A custom control was found to bootstrap our wizard step
                    string modulesAssemblyFolder = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
                    // With a custom assembly, there is no existence check. A missing file or type
                    // name throws here and aborts building the whole step list.
                    Assembly controlAssemblyPlugin = Assembly.LoadFrom(Path.Combine(modulesAssemblyFolder, controlAssemblyFile));
                    Type controlType = controlAssemblyPlugin.GetType(controlTypeName);
                    userControlTypeInstance = (IWizardStep)Activator.CreateInstance(controlType);
                }

                // Only elements that resolved to a step control become steps, so other descendants
                // in the XML are ignored.
                if (userControlTypeInstance != null)
                {
                    // String representing the step name <Step Id="ChooseLocation">
                    string id = XmlHelper.GetXmlAttribute(element, "id", string.Empty);
                    // Number representing the step in the list order <Step Id="ChooseLocation" Sequence="1">
                    int sequence = int.Parse(XmlHelper.GetXmlAttribute(element, "sequence", "-1"), CultureInfo.InvariantCulture);
                    // Number representing the next step in the list order <Step Id="1" Sequence="1" NextStep="2">
                    int nextSequence = int.Parse(XmlHelper.GetXmlAttribute(element, "nextStep", "-1"), CultureInfo.InvariantCulture);

                    // Create the Wizard Step given the results from the above calls
                    Step newStep = new Step
                    {
                        StepId = id,
                        SequenceId = sequence,
                        NextStepId = nextSequence,
                        ControlType = controlTypeName,
                        ModulesConfig = modulesConfig,
                        DynamicResourcesConfig = dynamicResourcesConfig,
                        BrandingConfig = brandingConfig,
                        StepsConfig = this,
                        UpdateMode = updateMode,
                        DCManager = dcenterManager,
                        DccManager = dccManager,
                        Log = log,
                        StepUi = (BaseWizardStep)userControlTypeInstance
                    };

                    // Every step shares the single plugin instance, which may be null.
                    newStep.ProductOperations = this.ProductOperations;

                    // The Wizard Step is added to the list in the order in which it is found in the XML
                    this.StepList.Add(newStep);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the previous step.
        /// </summary>
        /// <param name="currStep">The current step.</param>
        /// <returns>Previous step.</returns>
        public Step GetPreviousStep(Step currStep)
        {
            // The previous step is the first one whose NextStepId points at the current
            // SequenceId. If two steps point at the same step, the earlier one in the list wins.
            // currStep must not be null.
            var queryList = from x in this.StepList
                            where x.NextStepId == currStep.SequenceId
                            select x;

            if (queryList.ToList().Count > 0)
            {
                return queryList.First();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the next step.
        /// </summary>
        /// <param name="currStep">The current step.</param>
        /// <returns>Next step or null.</returns>
        public Step GetNextStep(Step currStep)
        {
            // Navigation starts at SequenceId 1. A missing sequence parses to -1, so such a step
            // is never reached by sequence.
            int nextStep = 0;

            // Could be null at start
            if (currStep == null)
            {
                nextStep = 1;
            }
            else
            {
                nextStep = currStep.NextStepId;
            }

            var queryList = from x in this.StepList
                            where x.SequenceId == nextStep
                            select x;

            if (queryList.ToList().Count > 0)
            {
                if (currStep == null)
                {
                    return queryList.First();
                }
                else if (currStep.NextStepId == -1)
                {
                    return null;
                }
                else
                {
                    return queryList.First();
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the step by name.
        /// </summary>
        /// <param name="name">Step name.</param>
        /// <returns>Step or null if not found.</returns>
        public Step GetStepByName(string name)
        {
            // A step without an id gets an empty string, so it never throws here. Duplicate ids
            // resolve to the first one in the list.
            var queryList = from x in this.StepList
                            where x.StepId.Equals(name, StringComparison.OrdinalIgnoreCase)
                            select x;

            if (queryList.ToList().Count > 0)
            {
                return queryList.First();
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
