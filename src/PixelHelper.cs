public abstract class PixelHelper {
    private const int RedMask = 16711680;

    private const int GreenMask = 65280;

    private const int BlueMask = 255;

    public static int LeftColor;

    public static int RightColor;

    /// <summary>
    /// Channels are masked but not shifted, so c is on a scale of 65536 and e on a scale of 256. A
    /// one-step difference in the top channel is 65536. Alpha comes from the raw inputs, not the
    /// converted colours.
    /// </summary>
    public static bool IsColorDifferent(int a, int b, int c, int e, int f, int g) {
        // The converted colours stay in these fields for callers to read after the call.
        PixelHelper.LeftColor = YuvConverter.ConvertCached(a);
        PixelHelper.RightColor = YuvConverter.ConvertCached(b);
        return MathHelper.Abs((PixelHelper.LeftColor & 16711680) - (PixelHelper.RightColor & 16711680)) > c || MathHelper.Abs((PixelHelper.LeftColor & 65280) - (PixelHelper.RightColor & 65280)) > e || MathHelper.Abs((PixelHelper.LeftColor & 255) - (PixelHelper.RightColor & 255)) > f || MathHelper.Abs(((a >> 24) & 255) - ((b >> 24) & 255)) > g;
    }

    /// <summary>
    /// Factors 2, 3 and 4 return a new buffer of c*e*a*a pixels; for example, 10x8 at factor 3
    /// gives 720. Any other factor returns b itself.
    /// </summary>
    public static int[] ScaleBuffer(int a, int[] b, int c, int e) {
        int[] f = null;
        switch (a) {
        case 2: {
                f = new int[c * e * a * a];
                Scaler2x.gtj(b, f, c, e);
                break;
            }

        case 3: {
                f = new int[c * e * a * a];
                Scaler3x.gtk(b, f, c, e);
                break;
            }

        case 4: {
                f = new int[c * e * a * a];
                BlockMixer.Scale4x(b, f, c, e);
                break;
            }

        default: {
                f = b;
                break;
            }
        }
        return f;
    }

    protected PixelHelper() {
    }
}
