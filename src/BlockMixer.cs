/*
 * Upscales a packed-int image fourfold: Scale4x fills a reused nine-entry neighbour array for each
 * source pixel, and MixBlock blends it into that pixel's 4x4 output block through ColorBlend.
 */
using UnityEngine;
public partial class BlockMixer : PixelHelper {
	/// <summary>
	/// Each entry blends the centre neighbors[4] with one or two others; the upper two rows draw on
	/// entries 1 and 2, the lower two on 6, 7 and 8.
	/// </summary>
	static void MixBlock(int[] output, int offset, int stride, int[] neighbors) {
		output[offset] = ColorBlend.Blend5To3(neighbors[4], neighbors[1]);
		output[offset + 1] = ColorBlend.Blend5To3(neighbors[4], neighbors[1]);
		output[offset + 2] = ColorBlend.Blend5_2_1(neighbors[4], neighbors[1], neighbors[2]);
		output[offset + 3] = ColorBlend.Blend5To3(neighbors[4], neighbors[2]);
		output[offset + stride] = ColorBlend.Blend7To1(neighbors[4], neighbors[1]);
		output[offset + stride + 1] = ColorBlend.Blend7To1(neighbors[4], neighbors[1]);
		output[offset + stride + 2] = ColorBlend.Blend7To1(neighbors[4], neighbors[2]);
		output[offset + stride + 3] = ColorBlend.Blend3To1(neighbors[4], neighbors[2]);
		output[offset + stride + stride] = ColorBlend.Blend3To1(neighbors[4], neighbors[6]);
		output[offset + stride + stride + 1] = ColorBlend.Blend7To1(neighbors[4], neighbors[6]);
		output[offset + stride + stride + 2] = ColorBlend.Blend7To1(neighbors[4], neighbors[8]);
		output[offset + stride + stride + 3] = ColorBlend.Blend3To1(neighbors[4], neighbors[8]);
		output[offset + stride + stride + stride] = ColorBlend.Blend5To3(neighbors[4], neighbors[6]);
		output[offset + stride + stride + stride + 1] = ColorBlend.Blend5_2_1(neighbors[4], neighbors[7], neighbors[6]);
		output[offset + stride + stride + stride + 2] = ColorBlend.Blend5_2_1(neighbors[4], neighbors[7], neighbors[8]);
		output[offset + stride + stride + stride + 3] = ColorBlend.Blend5To3(neighbors[4], neighbors[8]);
	}
	/// <summary>
	/// Scales by 4: each pixel's 3x3 neighbourhood (edges repeated) is mixed into its 4x4 block.
	/// </summary>
	public static void Scale4x(int[] src, int[] dst, int width, int height) {
		int[] neighbors = new int[9];
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				for (int i = 0; i < 9; i++) {
					// i % 3 gives the column offset from -1 to 1 and i / 3 the row offset, so
					// index 4 is the pixel itself.
					neighbors[i] = Scaler2x.At(src, width, height, x + i % 3 - 1, y + i / 3 - 1);
				}
				// For width 10, x 2, y 1 the origin is 160 + 8 = 168, row 4 column 8 of a 40-wide
				// output; dst needs 16*width*height entries.
				MixBlock(dst, y * 16 * width + x * 4, width * 4, neighbors);
			}
		}
	}
}
