namespace TorvaRen.SYDALOR.Models
{
    /// <summary>
    /// One side menu line: its text, the entry it opens and its icon glyph.
    /// </summary>
    public class HomeMenuItem
    {
        public MenuType MenuType { get; set; }

        public string Title { get; set; }

        public string Icon { get; set; }
    }
}
