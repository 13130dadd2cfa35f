/*
 * Bindable game record read from JSON. JsonPropertyName attributes map id, name, image name, an
 * updated id, status, three timestamps, a game id and a list of category ids. Each setter stores
 * the value and raises a change notification under the C# property name.
 */
using IXLANO.ViewModels;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IXLANO.Models.Dashboard
{
    public class GameItemModel : BaseViewModel
    {
        /// <summary>
        /// Private backing fields; System.Text.Json ignores them, so only the attributed public
        /// properties take part in serialization.
        /// </summary>
        private int Id;
        private string Name;
        private string ImageName;
        private int UpdatedId;
        private int Status;
        private string CreatedAt;
        private string UpdatedAt;
        private string DeletedAt;
        private int GameId;


        /// <summary>
        /// id and game_id are separate JSON fields, and this class does not relate one to the
        /// other.
        /// </summary>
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

        [JsonPropertyName("image_name")]

        public string imageName
        {
            get { return ImageName; }
            set { ImageName = value; OnPropertyChanged("imageName"); }
        }

        [JsonPropertyName("updated_id")]
        public int updatedId
        {
            get { return UpdatedId; }
            set { UpdatedId = value; OnPropertyChanged("updatedId"); }
        }


        [JsonPropertyName("status")]

        public int status
        {
            get { return Status; }
            set { Status = value; OnPropertyChanged("status"); }
        }

        /// <summary>
        /// Timestamps stay strings, so no date parsing happens here.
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

        /// <summary>
        /// Although it is declared among the properties, this field initializer runs before
        /// deserialization fills anything. CategoryId is therefore an empty list when category_id
        /// is absent, but an explicit JSON null replaces it with null.
        /// </summary>
        private List<int> CategoryId = new List<int>();

        [JsonPropertyName("game_id")]

        public int gameId
        {
            get { return GameId; }
            set { GameId = value; OnPropertyChanged("gameId"); }
        }
        /// <summary>
        /// Replacing the list raises a notification, but changing items inside it does not.
        /// </summary>
        [JsonPropertyName("category_id")]
        public List<int> categoryId
        {
            get { return CategoryId; }
            set { CategoryId = value; OnPropertyChanged("categoryId"); }
        }

    }
}
