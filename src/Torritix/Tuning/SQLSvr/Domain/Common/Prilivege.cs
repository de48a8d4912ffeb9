namespace Torritix.Tuning.SQLSvr.Domain.Common
{
    /// <summary>
    /// One missing privilege: the module and function it stops, what is needed, and its help page.
    /// </summary>
    public class Prilivege
    {
        public string ModuleName { get; set; }

        public string FunctionName { get; set; }

        public string PrivilegeStr { get; set; }

        public string HtmlFile { get; set; }
    }
}
