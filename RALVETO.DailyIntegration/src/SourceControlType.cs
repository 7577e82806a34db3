namespace RALVETO.DailyIntegration
{
    /// <summary>
    /// Defines the supported source control systems.
    /// </summary>
    public enum SourceControlType { None, TFS2010 }
}
