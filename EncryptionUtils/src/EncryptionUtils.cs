/*
 * Implements textbook RSA over 64-bit integers: BlackBox holds primes p1 and p2, modulus n and
 * exponents e and d, and encode and decode raise a number read from bytes to e or d modulo n.
 * generateVars derives n, b and d from chosen primes and e, reading d from the Bezout coefficient
 * that findGcd leaves in the public fields.
 */
using System;

namespace EncryptionUtils {
    public abstract class EncryptionRoutine {
        public abstract byte[] encode(byte[] src);
        public abstract byte[] decode(byte[] src);
    }

    public class BlackBox : EncryptionRoutine {
        /// <summary>
        /// Default key: 29 * 41 = 1189, lcm(28, 40) = 280, and 3 * 187 = 561 = 2 * 280 + 1, so
        /// decoding undoes encoding for any value below n.
        /// </summary>
        public long p1 = 29, p2 = 41, n = 1189, e = 3, b = 280, d = 187;
        public long gcd = 0, lcm = 0;
        public string debug = "";
        /// <summary>
        /// Working registers of findGcd, which resets them on each call; afterwards a * lastX + b *
        /// lastY equals the gcd.
        /// </summary>
        public long lastX = 1;
        public long lastY = 0;
        public long X = 0;
        public long Y = 1;
        public long quotient = 0;
        public long lres = 0;

        public BlackBox() {
            
        }

        /// <summary>
        /// Takes the key as given without checking it; b keeps its value, as only generateVars
        /// recomputes it.
        /// </summary>
        public BlackBox(long P1, long P2, long N, long E, long D) {
            this.p1 = P1;
            this.p2 = P2;
            this.n = N;
            this.e = E;
            this.d = D;
        }

        /// <summary>
        /// Square-and-multiply: walks e's bits from the lowest, multiplying result by the current
        /// square when a bit is set, so e = 3 (binary 11) gives b * b^2.
        /// </summary>
        private ulong modpow(ulong b, long e, long m) {
            //Prevent ambiguous math operations
            // Reduced first: a base of 2^32 or more would make B * B wrap.
            ulong B = b % (ulong)m;
            ulong E = (ulong)e;
            ulong M = (ulong)m;
            ulong result = 1;
            while (E != 0) {
                if ((E & 1) != 0) {
                    result = (result * B) % M;
                }
                E >>= 1;
                B = (B * B) % M;
            }
            return result;
        }

        public void setVars(long P1, long P2, long N, long E, long D) {
            p1 = P1;
            p2 = P2;
            n = N;
            e = E;
            d = D;
        }

        public long oldEncode(long b) {
            return (long)modpow((ulong)b, e, n);
        }
        public long oldDecode(long b) {
            return (long)modpow((ulong)b, d, n);
        }

        /// <summary>
        /// Accepts 8, 4 or 2 bytes read in platform byte order, otherwise null; the result is
        /// always 8 bytes, a length decode accepts.
        /// </summary>
        public override byte[] encode(byte[] b) {
            ulong num;
            if (b.Length == sizeof(ulong)) {
                num = BitConverter.ToUInt64(b, 0);
            } else if (b.Length == sizeof(uint)) {
                num = BitConverter.ToUInt32(b, 0);
            } else if (b.Length == sizeof(ushort)) {
                num = BitConverter.ToUInt16(b, 0);
            } else {
                return null;
            }
            // A value at or above n would come back reduced modulo n, so it cannot be encoded.
            if (num >= (ulong)n) {
                return null;
            }
            return BitConverter.GetBytes(modpow(num, e, n));
        }

        public override byte[] decode(byte[] b) {
            ulong num;
            if (b.Length == sizeof(ulong)) {
                num = BitConverter.ToUInt64(b, 0);
            } else if (b.Length == sizeof(uint)) {
                num = BitConverter.ToUInt32(b, 0);
            } else if (b.Length == sizeof(ushort)) {
                num = BitConverter.ToUInt16(b, 0);
            } else {
                return null;
            }
            return BitConverter.GetBytes(modpow(num, d, n));
        }

        /// <summary>
        /// findLcm runs before findGcd(e, b) because it also calls findGcd, which would overwrite
        /// the lastX that d comes from.
        /// </summary>
        public void generateVars(long P1, long P2, long E) {
            p1 = P1;
            p2 = P2;
            n = p1 * p2;
            e = E;
            b = findLcm(p1 - 1, p2 - 1);
            gcd = findGcd(e, b);
            if (gcd != 1) {
                throw new ArgumentException("E must share no factor with the lcm of P1 - 1 and P2 - 1.");
            }

            // lastX satisfies e * lastX ≡ 1 mod b; a negative one is lifted by adding b. For e =
            // 3, b = 280: lastX = -93, the loop tries i = 0 then 1, giving d = 187.
            d = lastX;
            long i = 0;
            while (d < 0) {
                d = lastX + (b * i);
                i++;
            }
        }

        /// <summary>
        /// With 28 and 40: 1120 / gcd 4 = 280.
        /// </summary>
        private long findLcm(long a, long b) {
            return (a * b) / findGcd(a, b);
        }

        private long findGcd2(long a, long b) { // extended euclid
            long s, old_s, t, old_t, r, old_r, quotient, tmp;
            s = 0;
            old_s = 1;
            t = 1;
            old_t = 0;
            r = b;
            old_r = a;
            while (r != 0) {
                quotient = old_r / r;
                tmp = s;
                s = old_s - quotient * s;
                old_s = tmp;
                tmp = t;
                t = old_t - quotient * t;
                old_t = tmp;
                tmp = r;
                r = old_r - quotient * r;
                old_r = tmp;
            }
            lastX = old_s;
            lastY = old_t;
            return old_r;
        }

        /// <summary>
        /// Each step replaces (a, b) with (b, a mod b) and updates the coefficient pairs alongside;
        /// temp holds the last nonzero remainder. For (3, 280) it returns 1 with lastX = -93.
        /// </summary>
        private long findGcd(long a, long b) {
            long temp = 0;
            quotient = 0;
            long temp2 = 0;
            X = 0;
            lastX = 1;
            Y = 1;
            lastY = 0;

            while (b != 0) {
                temp = b;
                quotient = a / b;
                b = a % b;
                a = temp;

                temp2 = X;
                X = lastX - quotient * X;
                lastX = temp2;

                temp2 = Y;
                Y = lastY - quotient * Y;
                lastY = temp2;
            }

            return temp;

        }
    }
}
