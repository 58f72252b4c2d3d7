/*
 * Declares three holder classes, each exposing a single settable string property and nothing else.
 */
namespace App
{
    public class ComboBoxItemString
    {
        public string SecurityString { get; set; }
    }

    public class ComboBoxBandString
    {
        public string BandString { get; set; }
    }

    public class ComboBoxRotationString
    {
        public string RotationString { get; set; }
    }
}
