/// <summary>
/// Pixel-art 3x scaling (Scale3x), the 3x3 form of Scaler2x with the same colour test.
/// </summary>
public class Scaler3x : PixelHelper
{
	/// <summary>
	/// Writes a copy of src that is three times wider and taller into dst, row by row. dst needs
	/// width*height*9 entries. Neighbours come through Scaler2x.At; the centre e is read directly.
	/// </summary>
	public static void Scale3x(int[] src, int[] dst, int width, int height)
	{
		int stride = width * 3;
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				int a = Scaler2x.At(src, width, height, x - 1, y - 1), b = Scaler2x.At(src, width, height, x, y - 1), c = Scaler2x.At(src, width, height, x + 1, y - 1);
				int d = Scaler2x.At(src, width, height, x - 1, y), e = src[y * width + x], f = Scaler2x.At(src, width, height, x + 1, y);
				int g = Scaler2x.At(src, width, height, x - 1, y + 1), h = Scaler2x.At(src, width, height, x, y + 1), i = Scaler2x.At(src, width, height, x + 1, y + 1);
				// Top-left cell of this pixel's 3x3 block. For width 4, x 1 and y 2, stride is 12
				// and o is 2*3*12+3 = 75.
				int o = y * 3 * stride + x * 3;
				// If b matches h or d matches f, every flag below is false, so the whole block is
				// e.
				bool open = !Scaler2x.Same(b, h) && !Scaler2x.Same(d, f);
				bool db = open && Scaler2x.Same(d, b), bf = open && Scaler2x.Same(b, f), dh = open && Scaler2x.Same(d, h), hf = open && Scaler2x.Same(h, f);
				dst[o] = db ? d : e;
				// An edge cell takes a neighbour only next to a matching corner pair, and only
				// where e differs from the far corner.
				dst[o + 1] = ((db && !Scaler2x.Same(e, c)) || (bf && !Scaler2x.Same(e, a))) ? b : e;
				dst[o + 2] = bf ? f : e;
				dst[o + stride] = ((db && !Scaler2x.Same(e, g)) || (dh && !Scaler2x.Same(e, a))) ? d : e;
				dst[o + stride + 1] = e;
				dst[o + stride + 2] = ((bf && !Scaler2x.Same(e, i)) || (hf && !Scaler2x.Same(e, c))) ? f : e;
				dst[o + stride * 2] = dh ? d : e;
				dst[o + stride * 2 + 1] = ((dh && !Scaler2x.Same(e, i)) || (hf && !Scaler2x.Same(e, g))) ? h : e;
				dst[o + stride * 2 + 2] = hf ? f : e;
			}
		}
	}
}
