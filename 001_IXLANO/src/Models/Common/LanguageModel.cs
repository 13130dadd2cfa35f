/*
 * A plain pair of key and value strings with no behavior.
 */
namespace IXLANO.Models.Common
{
    public class LanguageModel
    {
        public string key {  get; set; }
        public string value {  get; set; }
    }
}
