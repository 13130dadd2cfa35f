namespace IXLANO.Games.IL_2_Sturmovik.Events
{
    /// <summary>Event 0: the player has taken a vehicle.</summary>
    public class AircraftNameEvent
    {
        public string name;
    }

    /// <summary>Event 4: a bomb was dropped.</summary>
    public class BombReleaseEvent
    {
    }

    /// <summary>Event 5: a rocket was launched.</summary>
    public class RocketLaunchEvent
    {
    }

    /// <summary>Event 6: two vectors, taken as a collision.</summary>
    public class CollisionEvent
    {
    }

    /// <summary>Event 7: the aircraft was hit.</summary>
    public class HitEvent
    {
    }

    /// <summary>Event 8: the aircraft was damaged.</summary>
    public class DamageEvent
    {
    }

    /// <summary>Event 9: a gun fired.</summary>
    public class GunFiredEvent
    {
    }
}
