namespace LorneRex.Model.Entity
{
    public class ScannerPreset
    {
        public string scannerName { get; set; }
        public Color Color { get; set; }
        public Dpi Dpi { get; set; }
        public Size Size { get; set; }
    }
}
