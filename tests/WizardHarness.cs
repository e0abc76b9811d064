using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SetupBusiness.Core;

namespace SetupBusiness.Tests
{
    /// <summary>
    /// The wizard's steps joined as FrmMain joins them (settings file of the program, managers,
    /// plug-in), for server or workstation, install or update, without the window. Step events
    /// are recorded instead of being handled by FrmMain.
    /// </summary>
    internal sealed class WizardHarness
    {
        internal readonly XElement Products;
        internal readonly Logger Log = new Logger();
        internal readonly DeploymentCenterManager DCManager;
        internal readonly DeploymentCenterClientManager DccManager;
        internal readonly StepsConfig Steps;

        /// <summary>The steps asked for through ShowStep, in order.</summary>
        internal readonly List<Step> Shown = new List<Step>();

        /// <summary>The UI states the steps raised (next/back enabled and visible).</summary>
        internal readonly List<WizardStepEventArgs> UiStates = new List<WizardStepEventArgs>();

        /// <summary>How many times a step asked to go on by itself.</summary>
        internal int Proceeded;

        /// <param name="configure">Changes the product settings (service URL, paths) before the steps are built.</param>
        internal WizardHarness(bool isServer, bool updateMode, string serverFolder = "", Action<XElement> configure = null)
        {
            XDocument doc = XDocument.Load(TestEnvironment.ProgramPath + ".config");
            this.Products = doc.Descendants("productsConfig").First();
            configure?.Invoke(this.Products);
            this.DCManager = new DeploymentCenterManager(this.Log);
            this.DccManager = new DeploymentCenterClientManager(this.Products, this.Log, isServer, serverFolder);

            // StepsConfig looks the step types up in its caller's assembly unless a step names its
            // assembly, as here.
            XElement list = doc.Descendants(isServer ? "serverSteps" : "workstationSteps").Descendants(updateMode ? "updateSteps" : "installSteps").First();
            foreach (XElement step in list.Elements())
            {
                step.SetAttributeValue("controlAssembly", "SetupBusiness.exe");
            }

            this.Steps = new StepsConfig(list, this.Products, new BrandingConfig(doc.Descendants("branding").First()), new DynamicResourcesConfig(doc.Descendants("languageResources").First()), updateMode, this.DCManager, this.DccManager, this.Log);
            if (this.Steps.ProductOperations != null)
            {
                this.Steps.ProductOperations.IsServer = isServer;
                this.Steps.ProductOperations.UpdateMode = updateMode;
            }

            foreach (Step step in this.Steps.StepList)
            {
                step.ShowStep += (s, e) => this.Shown.Add(((WizardStepEventArgs)e).Step);
                step.UpdateUI += (s, e) => this.UiStates.Add((WizardStepEventArgs)e);
                step.CanProceed += (s, e) => this.Proceeded++;
                step.BringWindowToFront += (s, e) => { };
            }
        }

        /// <summary>The step with the given id.</summary>
        internal Step this[string id] => this.Steps.GetStepByName(id);
    }
}
