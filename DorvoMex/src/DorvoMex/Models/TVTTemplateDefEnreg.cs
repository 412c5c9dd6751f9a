namespace DorvoMex.Models
{
    /// <summary>
    /// One record of a template field: its content (RTF or text, HTML copy), the media source and
    /// the geometry changes made in the editor.
    /// </summary>
    public class TVTTemplateDefEnreg
    {
        public string content { get; set; } = "";
        public string contentHTML { get; set; } = "";
        public string source { get; set; } = "";
        public bool modified { get; set; }
        public int modDx { get; set; }
        public int modDy { get; set; }
        public int modTx { get; set; }
        public int modTy { get; set; }
        public int var3 { get; set; }
        public int var4 { get; set; }
    }
}
