/*
 * Resolves the car's data folder from the stored Assetto Corsa install path and fills an
 * AcdCarData from the INI files that exist there. A missing file or an unparsable value leaves the
 * default instead of failing. The tyre windows and the TC and ABS maps are only set up empty here.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using IniParser;
using IniParser.Model;
using Race_Hub_Scripts.Services.SimData;

namespace IXNENORManager.RaceHub.SimData.SimClasses.AcdFile
{
    /// <summary>
    /// Data of an Assetto Corsa car, read from the car's data folder (content/cars/&lt;model&gt;/data) under the
    /// game's installation path: names and fuel tank from car.ini, gear count from drivetrain.ini.
    /// </summary>
    public static class AcdMain
    {
        public enum Axle
        {
            Front,
            Rear
        }

        public class OptimalWindow
        {
            public float min;
            public float lowOptimal;
            public float optimal;
            public float highOptimal;
            public float max;
        }

        public class TireData
        {
            public OptimalWindow optimalTemperature;
        }

        public class CarData
        {
            public string carScreenName = "";
            public string carShortName = "";
            public float MaxFuel;
        }

        public class AcdCarData
        {
            public CarData carData = new CarData();
            public int gearMax;
            /// <summary>
            /// GetAcdCarData adds a TC entry and an ABS entry, each an empty map from decimal to
            /// int.
            /// </summary>
            public Dictionary<KeyShort, Dictionary<decimal, int>> TcAbsDict = new Dictionary<KeyShort, Dictionary<decimal, int>>();
            /// <summary>
            /// Both axles are present from construction, so looking up Front or Rear needs no
            /// existence check.
            /// </summary>
            public Dictionary<Axle, Dictionary<string, TireData>> TireDataDict = new Dictionary<Axle, Dictionary<string, TireData>>()
            {
                { Axle.Front, new Dictionary<string, TireData>() },
                { Axle.Rear, new Dictionary<string, TireData>() },
            };
        }

        public static AcdCarData GetAcdCarData(string carModel)
        {
            AcdCarData acdCarData = new AcdCarData();
            // Both keys are created before any early return, so callers always find TC and ABS in
            // TcAbsDict.
            acdCarData.TcAbsDict[KeyShort.TC] = new Dictionary<decimal, int>();
            acdCarData.TcAbsDict[KeyShort.ABS] = new Dictionary<decimal, int>();

            string installPath = GlobalData.GetSimInstallationPath(Sim_ID.AC);
            // With no install path or no model, it returns the defaults instead of throwing: empty
            // names and zero fuel and gears.
            if (string.IsNullOrEmpty(installPath) || string.IsNullOrEmpty(carModel))
            {
                return acdCarData;
            }
            // For install path P and model m this gives P/content/cars/m/data, joined with the
            // platform's separator.
            string dataPath = Path.Combine(installPath, "content", "cars", carModel, "data");
            FileIniDataParser parser = new FileIniDataParser();

            string carIni = Path.Combine(dataPath, "car.ini");
            if (File.Exists(carIni))
            {
                IniData car = parser.ReadFile(carIni);
                // If the key read yields null, the name becomes an empty string, so the names stay
                // non-null.
                acdCarData.carData.carScreenName = car["INFO"]["SCREEN_NAME"] ?? "";
                acdCarData.carData.carShortName = car["INFO"]["SHORT_NAME"] ?? "";
                // The invariant culture makes a value such as 62.5 parse the same on any locale.
                // On failure, TryParse writes 0 into MaxFuel.
                float.TryParse(car["FUEL"]["MAX_FUEL"], NumberStyles.Float, CultureInfo.InvariantCulture, out acdCarData.carData.MaxFuel);
            }

            string drivetrainIni = Path.Combine(dataPath, "drivetrain.ini");
            if (File.Exists(drivetrainIni))
            {
                // A missing or non-numeric COUNT leaves gearMax at 0, because TryParse sets its
                // out value to 0 on failure.
                int.TryParse(parser.ReadFile(drivetrainIni)["GEARS"]["COUNT"], out acdCarData.gearMax);
            }
            return acdCarData;
        }
    }
}
