namespace LorneRex.Model.Entity
{
    public enum Color { Grayscale, Colour, Lineart }

    public enum Dpi { _100 = 100, _150 = 150, _200 = 200, _300 = 300, _600 = 600 }

    public enum Size { _FA3, _FA4, _FA5 }

    public enum Format { JPEG, PNG, BMP, GIF, TIFF }
}
