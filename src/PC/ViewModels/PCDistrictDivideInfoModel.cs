using System;

namespace PC.ViewModels
{
    /// <summary>
    /// The hint about dividing districts: whether it is shown and its text. Raises
    /// <see cref="EventModelChanged"/> when either changes.
    /// </summary>
    public class PCDistrictDivideInfoModel
    {
        private bool _ShowInfoWindow;
        private string _InfoContent;

        public event Action EventModelChanged;

        public bool ShowInfoWindow
        {
            get => _ShowInfoWindow;
            set
            {
                _ShowInfoWindow = value;
                EventModelChanged?.Invoke();
            }
        }

        public string InfoContent
        {
            get => _InfoContent;
            set
            {
                _InfoContent = value;
                EventModelChanged?.Invoke();
            }
        }
    }
}
