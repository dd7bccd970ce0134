public abstract class PixelHelper {
    private const int RedMask = 16711680;

    private const int GreenMask = 65280;

    private const int BlueMask = 255;

    public static int LeftColor;

    public static int RightColor;

    /// <summary>
    /// Channels are masked but not shifted, so yTolerance is on a scale of 65536 and uTolerance on a
    /// scale of 256. A one-step difference in the top channel is 65536. Alpha comes from the raw
    /// inputs, not the converted colours.
    /// </summary>
    public static bool IsColorDifferent(int left, int right, int yTolerance, int uTolerance, int vTolerance, int alphaTolerance) {
        // The converted colours stay in these fields for callers to read after the call.
        PixelHelper.LeftColor = YuvConverter.ConvertCached(left);
        PixelHelper.RightColor = YuvConverter.ConvertCached(right);
        return MathHelper.Abs((PixelHelper.LeftColor & 16711680) - (PixelHelper.RightColor & 16711680)) > yTolerance || MathHelper.Abs((PixelHelper.LeftColor & 65280) - (PixelHelper.RightColor & 65280)) > uTolerance || MathHelper.Abs((PixelHelper.LeftColor & 255) - (PixelHelper.RightColor & 255)) > vTolerance || MathHelper.Abs(((left >> 24) & 255) - ((right >> 24) & 255)) > alphaTolerance;
    }

    /// <summary>
    /// Factors 2, 3 and 4 return a new buffer of width*height*factor*factor pixels; for example,
    /// 10x8 at factor 3 gives 720. Any other factor returns pixels itself.
    /// </summary>
    public static int[] ScaleBuffer(int factor, int[] pixels, int width, int height) {
        int[] scaled = null;
        switch (factor) {
        case 2: {
                scaled = new int[width * height * factor * factor];
                Scaler2x.Scale2x(pixels, scaled, width, height);
                break;
            }

        case 3: {
                scaled = new int[width * height * factor * factor];
                Scaler3x.Scale3x(pixels, scaled, width, height);
                break;
            }

        case 4: {
                scaled = new int[width * height * factor * factor];
                BlockMixer.Scale4x(pixels, scaled, width, height);
                break;
            }

        default: {
                scaled = pixels;
                break;
            }
        }
        return scaled;
    }

    protected PixelHelper() {
    }
}
