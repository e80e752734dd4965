namespace Plugins.CustomTitle
{
    internal static class Resource
    {
        /// <summary>The text of a new rules file: how a rule is written, and no rule.</summary>
        public const string DefaultRulesText =
            "# Custom title rules: one rule per line, the columns separated by tabs.\r\n" +
            "# Columns: process name, title pattern, document pattern, (not read), title replacement, document replacement.\r\n" +
            "# Patterns are regular expressions; a replacement may use the groups of its pattern ($1, $2, ...).\r\n" +
            "# Lines that start with # are comments.\r\n";
    }
}
