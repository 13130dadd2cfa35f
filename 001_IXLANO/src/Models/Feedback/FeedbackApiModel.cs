/*
 * Flat feedback payload whose snake_case property names are used as-is for serialization. It
 * carries sender details, product id and version, and ten answers, all held as strings.
 */
namespace IXLANO.Models.Feedback
{
    public class FeedbackApiModel
    {
        public string name { get; set; }
        public string email { get; set; }
        public string product_id { get; set; }
        public string product_version { get; set; }
        public string answer_one { get; set; }
        public string answer_two { get; set; }
        public string answer_three { get; set; }
        public string answer_four { get; set; }
        public string answer_five { get; set; }
        public string answer_six { get; set; }
        public string answer_seven { get; set; }
        public string answer_eight { get; set; }
        public string answer_nine { get; set; }
        public string answer_ten { get; set; }
    }
}
