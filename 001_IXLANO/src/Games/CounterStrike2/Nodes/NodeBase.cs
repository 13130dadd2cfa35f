namespace IXLANO.Games.CounterStrike2.Nodes
{
    using System;
    using System.Text.Json.Nodes;

    /// <summary>
    /// One section of the game-state JSON. A missing number reads -1, a missing text null and a
    /// missing or unknown enum value Undefined, so a section the game did not send gives a node of
    /// such values rather than null.
    /// </summary>
    public abstract class NodeBase
    {
        protected readonly JsonObject json;

        protected NodeBase(JsonNode json)
        {
            this.json = json as JsonObject ?? new JsonObject();
        }

        protected int getInt(string name)
        {
            return json[name] is JsonValue value && value.TryGetValue(out int result) ? result : -1;
        }

        protected string getString(string name)
        {
            return json[name] is JsonValue value && value.TryGetValue(out string result) ? result : null;
        }

        /// <summary>
        /// The game writes enum values as "Submachine Gun", "ct_win_elimination" or "freezetime";
        /// spaces and underscores are dropped and case ignored to match the member names.
        /// </summary>
        protected static T getEnum<T>(string value) where T : struct
        {
            return Enum.TryParse(value?.Replace(" ", "").Replace("_", ""), true, out T result) ? result : default(T);
        }
    }
}
