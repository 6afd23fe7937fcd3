/*
 * Bindable door entry whose header arrow visibility, Rssi, arrow image source, strength indicator
 * and ColSp are written through ObservableObject's SetProperty, while Id, SerialNumber and
 * Description are plain auto-properties.
 */
using DRATETIX.Portable.Helpers;

namespace DRATETIX.Portable.Models
{
    public class NoTourDoor : ObservableObject
    {
        private bool isHeaderArrowVisible;        

        /// <summary>
        /// These plain properties raise no change notification from this class, so a bound view
        /// does not update when they change later.
        /// </summary>
        public int Id { get; set; }

        public string SerialNumber { get; set; }

        public string Description { get; set; }

        public bool IsHeaderArrowVisible
        {
            get { return isHeaderArrowVisible; }
            set { SetProperty(ref isHeaderArrowVisible, value); }
        }

        private int rssi;

        public int Rssi
        {
            get { return rssi; }
            set { SetProperty(ref rssi, value); }
        }

        private string arrowDirectionImageSource;

        public string ArrowDirectionImageSource
        {
            get { return arrowDirectionImageSource; }
            set { SetProperty(ref arrowDirectionImageSource, value); }
        }

        private string strengthIndicator;

        public string StrengthIndicator
        {
            get { return strengthIndicator; }
            set { SetProperty(ref strengthIndicator, value); }
        }

        private int colSp;

        public int ColSp
        {
            get { return colSp; }
            set { SetProperty(ref colSp, value); }
        }


    }
}
