/*
 * Builds, on first request, a lookup table with one entry for each whole-number key from -20 to
 * 39, and returns the same static dictionary on every later call. The entries are added in
 * ascending key order, and their values rise with the key, so neighbouring keys can bracket a
 * value between them. The class holds no other state; the dictionary is both the cache and the
 * result.
 */
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace MetV6.Tool
{
    public class CalcParm
    {
        /// <summary>
        /// Shared by every caller, and empty until the first call to GetPartialPressureOfWaterVapor
        /// fills it with 60 entries.
        /// </summary>
        static Dictionary<int, double> PartialPressureOfWaterVapor = new();
        public static Dictionary<int, double> GetPartialPressureOfWaterVapor()
        {
            // A non-empty dictionary is taken as fully built, so the Add calls below run only
            // once; without this check a second call would throw ArgumentException on the
            // duplicate key -20.
            if (PartialPressureOfWaterVapor.Count > 0) return PartialPressureOfWaterVapor;
            // Keys step by one, so only whole numbers can be looked up; indexing with a key such
            // as 40 or -21 makes the dictionary indexer throw KeyNotFoundException.
            PartialPressureOfWaterVapor.Add(-20, 0.0102);
            PartialPressureOfWaterVapor.Add(-19, 0.0113);
            PartialPressureOfWaterVapor.Add(-18, 0.0125);
            PartialPressureOfWaterVapor.Add(-17, 0.0137);
            PartialPressureOfWaterVapor.Add(-16, 0.0150);
            PartialPressureOfWaterVapor.Add(-15, 0.0165);
            PartialPressureOfWaterVapor.Add(-14, 0.0181);
            PartialPressureOfWaterVapor.Add(-13, 0.0198);
            PartialPressureOfWaterVapor.Add(-12, 0.0217);
            PartialPressureOfWaterVapor.Add(-11, 0.0237);
            PartialPressureOfWaterVapor.Add(-10, 0.0259);
            PartialPressureOfWaterVapor.Add(-9, 0.0283);
            PartialPressureOfWaterVapor.Add(-8, 0.0309);
            PartialPressureOfWaterVapor.Add(-7, 0.0336);
            PartialPressureOfWaterVapor.Add(-6, 0.0367);
            PartialPressureOfWaterVapor.Add(-5, 0.0400);
            PartialPressureOfWaterVapor.Add(-4, 0.0436);
            PartialPressureOfWaterVapor.Add(-3, 0.0475);
            PartialPressureOfWaterVapor.Add(-2, 0.0516);
            PartialPressureOfWaterVapor.Add(-1, 0.0561);
            PartialPressureOfWaterVapor.Add(0, 0.0609);
            PartialPressureOfWaterVapor.Add(1, 0.0656);
            PartialPressureOfWaterVapor.Add(2, 0.0704);
            PartialPressureOfWaterVapor.Add(3, 0.0757);
            PartialPressureOfWaterVapor.Add(4, 0.0811);
            PartialPressureOfWaterVapor.Add(5, 0.0870);
            PartialPressureOfWaterVapor.Add(6, 0.0932);
            PartialPressureOfWaterVapor.Add(7, 0.0999);
            PartialPressureOfWaterVapor.Add(8, 0.1070);
            PartialPressureOfWaterVapor.Add(9, 0.1146);
            PartialPressureOfWaterVapor.Add(10, 0.1225);
            PartialPressureOfWaterVapor.Add(11, 0.1309);
            PartialPressureOfWaterVapor.Add(12, 0.1399);
            PartialPressureOfWaterVapor.Add(13, 0.1494);
            PartialPressureOfWaterVapor.Add(14, 0.1595);
            PartialPressureOfWaterVapor.Add(15, 0.1701);
            PartialPressureOfWaterVapor.Add(16, 0.1813);
            PartialPressureOfWaterVapor.Add(17, 0.1932);
            PartialPressureOfWaterVapor.Add(18, 0.2064);
            PartialPressureOfWaterVapor.Add(19, 0.2197);
            PartialPressureOfWaterVapor.Add(20, 0.2338);
            PartialPressureOfWaterVapor.Add(21, 0.2487);
            PartialPressureOfWaterVapor.Add(22, 0.2644);
            PartialPressureOfWaterVapor.Add(23, 0.2810);
            PartialPressureOfWaterVapor.Add(24, 0.2985);
            PartialPressureOfWaterVapor.Add(25, 0.3169);
            PartialPressureOfWaterVapor.Add(26, 0.3363);
            PartialPressureOfWaterVapor.Add(27, 0.3567);
            PartialPressureOfWaterVapor.Add(28, 0.3782);
            PartialPressureOfWaterVapor.Add(29, 0.4008);
            PartialPressureOfWaterVapor.Add(30, 0.4246);
            PartialPressureOfWaterVapor.Add(31, 0.4496);
            PartialPressureOfWaterVapor.Add(32, 0.4758);
            PartialPressureOfWaterVapor.Add(33, 0.5034);
            PartialPressureOfWaterVapor.Add(34, 0.5324);
            PartialPressureOfWaterVapor.Add(35, 0.5628);
            PartialPressureOfWaterVapor.Add(36, 0.5946);
            PartialPressureOfWaterVapor.Add(37, 0.6281);
            PartialPressureOfWaterVapor.Add(38, 0.6631);
            PartialPressureOfWaterVapor.Add(39, 0.6998);

            // The caller receives the static instance itself, not a copy, so any entry it adds or
            // changes is seen by every later call.
            return PartialPressureOfWaterVapor;
        }
    }
}
