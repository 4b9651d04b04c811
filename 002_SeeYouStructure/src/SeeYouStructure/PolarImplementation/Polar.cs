/*
 * Models a glider polar where sink is a quadratic in speed, w = A·v² + B·v + C, after the speed is
 * converted by Globals.MsToPolar. EMax and WMin are derived from the same three coefficients.
 */
using System;

namespace SeeYouStructure.PolarImplementation
{
    public class Polar : IPolar
    {
        // Implementation
        #region IPolar
        public string Name { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double Vmin { get; set; }
        public double LoadMin { get; set; }
        public byte Flag { get; set; }
        public bool Selected { get; set; }

        /// <summary>
        /// w/v = A·v + B + C/v is smallest at v = √(C/A), where it equals 2√(AC) + B. With the
        /// defaults that is 3.229 − 2.55 = 0.679 before scaling by MS2PLR. Zero, negative or NaN
        /// values give 9999.
        /// </summary>
        public double EMax {
            get {
                double s = (2 * Math.Sqrt(A * C) + B) * Globals.MS2PLR;
                return s > 0 ? 1 / s : 9999;
                }
        }
        /// <summary>
        /// This is the vertex of the quadratic, reached at v = −B/(2A). With the defaults it is
        /// 1.58 − 6.5025/6.6 ≈ 0.595.
        /// </summary>
        public double WMin { get {
                return -0.25*B*B/A+C;
        } }

        #endregion

        public Polar() {
            Name = "  default";
            A = 1.65;
            B = -2.55;
            C = 1.58;
            Vmin = 20;
            LoadMin = 30;
        }

        /// <summary>
        /// A null argument leaves every property at its type default (Name null, coefficients 0),
        /// not the parameterless defaults. Flag and Selected are not copied.
        /// </summary>
        public Polar(IPolar APolar) {
            if (APolar == null) {
                return;
            }
            this.Name = APolar.Name;
            this.A = APolar.A;
            this.B = APolar.B;
            this.C = APolar.C;
            this.Vmin = APolar.Vmin;
            this.LoadMin = APolar.LoadMin;
        }
        public Polar(string Name, double A, double B, double C, double Vmin, double LoadMin) {
            this.Name = Name;
            this.A = A;
            this.B = B;
            this.C = C;
            this.Vmin = Vmin;
            this.LoadMin = LoadMin;
        }

        private void Init() {
            Name = "  default";
            A = 1.65;
            B = -2.55;
            C = 1.58;
            Vmin = 20;
            LoadMin = 30;
        }
        public double W(double v) {
            return W(v, 1);
        }
        /// <summary>
        /// A load factor above 1 is square-rooted, so 4 becomes 2, giving (A/2·v + B)·v + 2C.
        /// Values of 1 or less are used unchanged.
        /// </summary>
        private double W(double v, double LoadFac) {
            v = Globals.MsToPolar(v);
            if (LoadFac > 1) {
                LoadFac = System.Math.Sqrt(LoadFac);
            }
            return (A / LoadFac * v + B) * v + C * LoadFac;
        }

        public bool Calculate(double[] v, double[] w) {
            throw new NotImplementedException("Polar.Calculate(double[] v, double[] w)");
        }
    }
}
