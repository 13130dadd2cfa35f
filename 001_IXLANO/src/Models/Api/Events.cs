/*
 * Holds one event name, set once through the constructor.
 */
namespace IXLANO.Models.Api
{
    public class Events
    {
        public string name { get; set; }
        public Events(string name) { this.name = name; }
    }
}
