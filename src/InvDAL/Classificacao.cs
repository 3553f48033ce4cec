namespace InvDAL
{
    /// <summary>
    /// An economic classification: its code in three parts, the whole code (Value) and its
    /// description.
    /// </summary>
    public class Classificacao
    {
        public string Val1 { get; set; }
        public string Val2 { get; set; }
        public string Val3 { get; set; }
        public string Descricao { get; set; }
        public string Value { get; set; }
    }
}
