namespace Dradetix.InovarUtils
{
    /// <summary>
    /// Version information in the school platform's format; the field names are the ones the
    /// platform reads.
    /// </summary>
    public class InfoVersao
    {
        public string nIF { get; set; }
        public string nomeEscola { get; set; }
        public int app { get; set; }
        public string version { get; set; }
        public string dBVersion { get; set; }
        public string uRL { get; set; }
        public string infoAdicional { get; set; }
        public int versaoApiInovarApp { get; set; }
    }
}
