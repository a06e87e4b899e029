/*
 * Turns six flags into a string under a shared lock, and turns an object back into six flags
 * through LicenseHelper.TryMatchSegments; ExtractFlags clears every flag when VerifyIntegrity(80)
 * fails.
 */
using Gating;
using App.Hashing;
using Licensing2;
using Runtime.Bootstrap;
using System.Runtime.CompilerServices;

namespace Gating
{
    internal class StatusChecker
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildState(bool e, bool r, bool s, bool t, bool u, bool v)
        {
            // Holding ValidationLock makes the CFeprlnSgB call and the key build one step for
            // other holders of this lock.
            lock (LicenseHelper.ValidationLock)
            {
                LicenseHelper.CFeprlnSgB(false);
                // The flags go in as e, s, t, r, u, v, so r moves to fourth place.
                return LicenseHelper.BuildMachineKey(e, s, t, r, u, v, true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExtractFlags(
            object e,
            out bool r,
            out bool s,
            out bool t,
            out bool u,
            out bool v,
            out bool w
        )
        {
            LicenseHelper.LicenseState c;
            bool e1 = false;
            bool e2 = false;
            bool e3 = false;
            bool e4 = false;
            bool e5 = false;
            bool e6 = false;
            // On failure no matching runs and all outputs are false.
            if (!CryptoHelper.VerifyIntegrity(80))
            {
                r = false;
                s = false;
                t = false;
                u = false;
                v = false;
                w = false;
                return;
            }
            // All six segments are enabled before matching.
            c = new LicenseHelper.LicenseState();
            c.UseSegment0 = true;
            c.UseSegment1 = true;
            c.UseSegment2 = true;
            c.UseSegment3 = true;
            c.UseSegment4 = true;
            c.UseSegment5 = true;
            c.MachineKey = e;
            LicenseHelper.TryMatchSegments(0, c, ref e1, ref e2, ref e3, ref e4, ref e5, ref e6);
            // Results are remapped, so s takes the fourth result and t and u take the second and
            // third.
            r = e1;
            s = e4;
            t = e2;
            u = e3;
            v = e5;
            w = e6;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatusChecker()
        {
            // Every new instance calls Bootstrapper.Initialize.
            Bootstrapper.Initialize();
        }

        internal static bool IsAlwaysTrue()
        {
            return true;
        }

        internal static bool IsAlwaysFalse()
        {
            return false;
        }
    }
}
