/*
 * Exposes the Mae tab's view display type, which is stored directly in the shared config, and a
 * command that sets it from a bound parameter.
 */
using MediaManager.ViewModel;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace MediaManager.TabMae
{
    public class ViewOptionsVm : ViewOptionsBaseVm
    {
        public ViewOptionsVm()
        {
            ChangeViewDisplayTypeCommand = new RelayCommand<ViewDisplayTypes>(t => ViewDisplayType = t);
        }

        public ViewDisplayTypes ViewDisplayType
        {
            get { return config.MaeViewDisplayType; }
            set
            {
                // Only a real change writes to the config and raises notifications. IsDetailsView
                // is notified as well because its value is derived from this one.
                if (ViewDisplayType != value)
                {
                    config.MaeViewDisplayType = value;
                    Notify(nameof(ViewDisplayType));
                    Notify(nameof(IsDetailsView));
                }
            }
        }

        public override bool IsDetailsView
        {
            get { return ViewDisplayType == ViewDisplayTypes.DetailsView; }
            set { if (value) ViewDisplayType = ViewDisplayTypes.DetailsView; }
        }

        public ICommand ChangeViewDisplayTypeCommand { get; private set; }
    }
}
