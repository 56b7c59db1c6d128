/*
 * Nested classes used as signal types for gameplay events; only BlessingChannelingChange carries
 * data, a NormalizedValue float, while the rest are empty markers.
 */
using UnityEngine;

public static class GameplaySignals
{
    public class BlessingChannelingStart
    {
        
    }

    public class BlessingChannelingEnd
    {
        
    }
    
    public class BlessingChannelingChange
    {
        public float NormalizedValue;
    }
    
    public class BlessingChannelingCompleted
    {
        
    }

    public class LocationCompleted
    {
        
    }
    
    public class GameOverWin
    {
        
    }

    public class GameOverLose
    {
        
    }

    public class PlayClicked
    {
    }
}
