namespace Talrotro.Util
{
    /// <summary>A move on a sheet: a number of columns, then rows.</summary>
    public struct Offset
    {
        public readonly int col;
        public readonly int row;

        public Offset(int col, int row)
        {
            this.col = col;
            this.row = row;
        }

        public Offset Add(int col, int row)
        {
            return new Offset(this.col + col, this.row + row);
        }
    }
}
