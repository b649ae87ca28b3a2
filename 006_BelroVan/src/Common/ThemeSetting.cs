/*
 * Theme runs -1, 0, 1 (SystemSetting, Light, Dark); theme holds its own text.
 */
namespace BelroVan.Common
{
    public class ThemeSetting
    {
        public enum Theme
        {
            SystemSetting = -1,
            Light,
            Dark
        };

        public string theme { get; set; }
    }
}
