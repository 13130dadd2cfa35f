/*
 * Bindable game list entry holding a name, image, category ids, visibility text, id, an active
 * flag and an action-required flag, each raising a change notification when set.
 */
using IXLANO.ViewModels;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IXLANO.Models.Dashboard
{
    public class DashboadGameListModel : BaseViewModel
    {
        private bool _isActive;

        /// <summary>
        /// These backing members are private auto-properties, which System.Text.Json neither reads
        /// nor writes; only the public lowercase wrappers can be serialized.
        /// </summary>
        private string GameName { get; set; }
        private List<int> CategoryId { get; set; }
        private string Image { get; set; }
        private string IsVisible { get; set; }
        private int ID { get; set; }
        private bool ActionRequiredButtonVisibility { get; set; }

        /// <summary>
        /// IsActive notifies only when the value actually changes, while every other setter here
        /// notifies on each assignment, even when the value is the same.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }

        public string gameName
        {
            get { return GameName; }
            set { GameName = value; OnPropertyChanged("gameName"); }
        }
        /// <summary>
        /// isVisible is a string, not a bool, so any binding has to compare or convert the text.
        /// </summary>
        public string isVisible
        {
            get { return IsVisible; }
            set { IsVisible = value; OnPropertyChanged("isVisible"); }
        }
        /// <summary>
        /// Stores the list reference as given, so adding or removing items raises no notification.
        /// </summary>
        public List<int> categoryId
        {
            get { return CategoryId; }
            set { CategoryId = value; OnPropertyChanged("categoryId"); }
        }
        public string image
        {
            get { return Image; }
            set { Image = value; OnPropertyChanged("image"); }
        }
        public int iD
        {
            get { return ID; }
            set { ID = value; OnPropertyChanged("iD"); }
        }
        public bool actionRequiredButtonVisibility
        {
            get { return ActionRequiredButtonVisibility; }
            set { ActionRequiredButtonVisibility = value; OnPropertyChanged("actionRequiredButtonVisibility"); }
        }
    }
}
