namespace Plugins.CustomTitle;

public partial class CustomTitlePlugin
{
    // Before it moved, the local rules file was kept under the same name in the data folder.
    private static string LocalRulesFileName => LocalizedStrings.ev(19353);
}
