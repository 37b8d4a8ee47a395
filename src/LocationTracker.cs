/*
 * Names the district the player stands in by asking the game for the district-type zone hash at
 * the player's position and matching it against the hash of each listed name. Init records the
 * starting district. HasLocationChanged queries again and, on a difference, queries once more to
 * store the new name, so a caller learns of each change once. Update does nothing, and OnExit
 * resets the name to "Unknown".
 */
using Rage;
using Rage.Native;

namespace BelreMex
{
    internal class LocationTracker
    {
        public string CurrentLocation { get; set; } = "Unknown";
        private float locationPollingTime = 0f;

        private string[] _districts =
        {
            "GuarmaD",
            "BayouNwa",
            "BigValley",
            "BluewaterMarsh",
            "ChollaSprings",
            "Cumberland",
            "DiezCoronas",
            "GaptoothRidge",
            "GreatPlains",
            "GrizzliesEast",
            "GrizzliesWest",
            "HennigansStead",
            "Perdido",
            "PuntaOrgullo",
            "RioBravo",
            "Roanoke",
            "ScarlettMeadows",
            "TallTrees",
            "Heartlands"
        };

        public void Init()
        {
            UpdateLocation();
            Game.LogTrivialDebug("Starting Location: " + CurrentLocation);
        }

        public void Update()
        {
        }

        public void OnExit()
        {
            CurrentLocation = "Unknown";
            locationPollingTime = 0f;
        }

        public bool HasLocationChanged()
        {
            // A zone outside the list gives "Unknown" on both sides, so staying there never counts
            // as a change, though each call still shows and logs the no-match message.
            if (!CurrentLocation.Equals(GetCurrentLocationName()))
            {
                UpdateLocation();
                return true;
            }
            return false;
        }

        private void UpdateLocation()
        {
            string before = CurrentLocation;
            CurrentLocation = GetDistrictNameFromHash(GetMapZoneAt(Game.LocalPlayer.Character.Position));
            Game.LogTrivialDebug("Location changed from " + before + " to " + CurrentLocation);
        }
        private string GetCurrentLocationName()
        {
            return GetDistrictNameFromHash(GetMapZoneAt(Game.LocalPlayer.Character.Position));
        }

        private uint GetMapZoneAt(Vector3 position)
        {
            return Game.CallNative<uint>(0x43AD8FC02B429D33UL, new NativeArgument[] {position.X, position.Y, position.Z, 10}); // x, y, z, mapZoneType (10, "DISTRICT")
        }
        private string GetDistrictNameFromHash(uint hash)
        {
            // Names are hashed again on every call and checked in list order. The first name whose
            // hash equals the zone hash is returned.
            for (int i = 0; i < _districts.Length; i++)
            {

                uint districtHash = Game.GetHashKey(_districts[i]);
                if (districtHash == hash)
                {
                    return _districts[i];
                }
            }
            Game.DisplaySubtitle("No district found for hash: " + hash);
            Game.LogTrivialDebug("No district found for hash: " + hash);
            return "Unknown";
        }
    }
}
