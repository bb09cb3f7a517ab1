namespace LogicBuildSpace
{
    /// <summary>
    /// A ficha (data sheet) of an imported Minolio logic: one program, named by its Ficha_id and
    /// numbered by its cod_fic. A value type, so the rows of one ficha give equal values and
    /// Distinct keeps one per program.
    /// </summary>
    public struct FichaInfo
    {
        public string name;
        public int code;

        public FichaInfo(string name, int code)
        {
            this.name = name;
            this.code = code;
        }
    }
}
