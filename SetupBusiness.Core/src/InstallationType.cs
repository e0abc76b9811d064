namespace SetupBusiness.Core
{
    /// <summary>
    /// Install types, with the install type codes of <see cref="Constants"/> as values.
    /// </summary>
    public enum InstallationType
    {
        /// <summary>Network server install (<see cref="Constants.InstallRede"/>).</summary>
        Network = Constants.InstallRede,

        /// <summary>Single machine server install (<see cref="Constants.InstallMonoposto"/>).</summary>
        AdvancedServer = Constants.InstallMonoposto,

        /// <summary>Workstation install (<see cref="Constants.InstallPosto"/>).</summary>
        WorkstationOrDrive = Constants.InstallPosto
    }
}
