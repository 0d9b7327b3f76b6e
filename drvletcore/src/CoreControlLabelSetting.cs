namespace drvletcore
{
    /// <summary>
    /// The name of one setting, beside its control.
    /// </summary>
    public class CoreControlLabelSetting : CoreControlLabel
    {
    }
}
