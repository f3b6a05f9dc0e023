namespace LorneRex.Model.Entity
{
    public class Preset
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Color Color { get; set; }
        public Dpi Dpi { get; set; }
        public Size Size { get; set; }
        public string ThumbnailLink { get; set; }
        public string User { get; set; }
    }
}
