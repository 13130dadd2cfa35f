/*
 * Bindable category entry read from JSON. Each property is tied to a snake_case field by
 * JsonPropertyName and raises a change notification on every assignment, including the assignments
 * made during deserialization.
 */
using IXLANO.ViewModels;
using System.Text.Json.Serialization;

namespace IXLANO.Models.Dashboard
{
    public class CategoryItemModel : BaseViewModel
    {

        /// <summary>
        /// These backing fields differ from the public properties only in capitalization;
        /// System.Text.Json ignores private fields, so only the attributed public properties are
        /// serialized.
        /// </summary>
        private string TranslatedName;
        private string Name;
        private string CreatedAt;
        private string UpdatedAt;
        private string DeletedAt;
        private int Id;
        private int Status;

        [JsonPropertyName("id")]
        public int id
        {
            get { return Id; }
            set { Id = value; OnPropertyChanged("id"); }
        }

        [JsonPropertyName("name")]

        public string name
        {
            get { return Name; }
            set { Name = value; OnPropertyChanged("name"); }
        }

        /// <summary>
        /// Stored separately from name. Notifications use the C# name translatedName, not the JSON
        /// name translated_name, and bindings must use the C# name.
        /// </summary>
        [JsonPropertyName("translated_name")]
        public string translatedName
        {
            get { return TranslatedName; }
            set { TranslatedName = value; OnPropertyChanged("translatedName"); }
        }


        [JsonPropertyName("status")]
        public int status
        {
            get { return Status; }
            set { Status = value; OnPropertyChanged("status"); }
        }

        /// <summary>
        /// Timestamps stay strings, so no date parsing happens, and a null or unusually formatted
        /// value deserializes without error.
        /// </summary>
        [JsonPropertyName("created_at")]
        public string createdAt
        {
            get { return CreatedAt; }
            set { CreatedAt = value; OnPropertyChanged("createdAt"); }
        }

        [JsonPropertyName("updated_at")]
        public string updatedAt
        {
            get { return UpdatedAt; }
            set { UpdatedAt = value; OnPropertyChanged("updatedAt"); }
        }

        [JsonPropertyName("deleted_at")]
        public string deletedAt
        {
            get { return DeletedAt; }
            set { DeletedAt = value; OnPropertyChanged("deletedAt"); }
        }
    }
}
