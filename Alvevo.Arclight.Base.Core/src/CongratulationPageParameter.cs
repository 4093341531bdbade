/*
 * Takes a snapshot of another congratulation page consumer's two button commands, two button texts
 * and source, and exposes them read-only.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core
{
    public class CongratulationPageParameter : ICongratulationPageConsumer
    {
        public CongratulationPageParameter(ICongratulationPageConsumer source)
        {
            ButtonOneCommand = source?.ButtonOneCommand;
            ButtonTwoCommand = source?.ButtonTwoCommand;
            ButtonOneText = source?.ButtonOneText;
            ButtonTwoText = source?.ButtonTwoText;
            // A null source leaves the commands and texts null and Source at the enum's default
            // value.
            Source = source?.Source ?? default;
        }
        public Command ButtonOneCommand { get;}
        public Command ButtonTwoCommand { get; }
        public string ButtonOneText { get; }
        public string ButtonTwoText { get; }
        public NorroVoEnum Source { get; }
    }
}
