/// <summary>
/// Pixel-art 2x scaling (Scale2x): each pixel becomes a 2x2 block whose corners take an edge
/// neighbour's colour where two neighbours meet along that corner. Colours are compared in YUV
/// as PixelHelper does. Pixels are 0xAARRGGBB; edges repeat the border pixels.
/// </summary>
public class Scaler2x : PixelHelper
{
	internal static bool Same(int a, int b)
	{
		return a == b || !PixelHelper.IsColorDifferent(a, b, 3145728, 1792, 6, 0);
	}

	internal static int At(int[] src, int width, int height, int x, int y)
	{
		return src[((y < 0) ? 0 : ((y >= height) ? (height - 1) : y)) * width + ((x < 0) ? 0 : ((x >= width) ? (width - 1) : x))];
	}

	public static void Scale2x(int[] src, int[] dst, int width, int height)
	{
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				int e = src[y * width + x];
				int b = Scaler2x.At(src, width, height, x, y - 1);
				int d = Scaler2x.At(src, width, height, x - 1, y);
				int f = Scaler2x.At(src, width, height, x + 1, y);
				int h = Scaler2x.At(src, width, height, x, y + 1);
				int o = y * 2 * width * 2 + x * 2;
				bool open = !Scaler2x.Same(b, h) && !Scaler2x.Same(d, f);
				dst[o] = (open && Scaler2x.Same(d, b)) ? d : e;
				dst[o + 1] = (open && Scaler2x.Same(b, f)) ? f : e;
				dst[o + width * 2] = (open && Scaler2x.Same(d, h)) ? d : e;
				dst[o + width * 2 + 1] = (open && Scaler2x.Same(h, f)) ? f : e;
			}
		}
	}
}
