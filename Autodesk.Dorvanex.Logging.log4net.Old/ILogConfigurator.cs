namespace Autodesk.Dorvanex.Logging
{
    /// <summary>
    /// Sets up the logging system from a configuration file. Implemented by
    /// <see cref="Autodesk.Dorvanex.Logging.log4net.Old.LogConfigurator"/>.
    /// </summary>
    public interface ILogConfigurator
    {
        void Configure(string configFile);
        void Configure();
    }
}
