/* Stand-in for the maker's native ePass library (ePassApi3Native): image conversion for
 * EPassConvertImage, decoding JPEG (libjpeg) and PNG (libpng), encoding PNG and BMP. */
#include <setjmp.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <jpeglib.h>
#include <png.h>
#include "epass.h"

enum { Bmp = 1, Png = 2, Jpeg = 3 };

static void jpeg_error(j_common_ptr d)
{
	longjmp(*(jmp_buf *)d->client_data, 1);
}

/* Decodes into 8-bit RGB rows, top row first. */
static uint8_t *decode(int format, const uint8_t *src, size_t n, int *w, int *h)
{
	uint8_t *volatile rgb = NULL;
	if (format == Jpeg) {
		struct jpeg_decompress_struct d;
		struct jpeg_error_mgr err;
		jmp_buf env;
		d.err = jpeg_std_error(&err);
		err.error_exit = jpeg_error;
		jpeg_create_decompress(&d);
		d.client_data = &env;
		if (setjmp(env)) {
			jpeg_destroy_decompress(&d);
			free(rgb);
			return NULL;
		}
		jpeg_mem_src(&d, src, n);
		if (jpeg_read_header(&d, TRUE) == JPEG_HEADER_OK) {
			d.out_color_space = JCS_RGB;
			jpeg_start_decompress(&d);
			*w = d.output_width;
			*h = d.output_height;
			rgb = malloc((size_t)*w * *h * 3);
			while (d.output_scanline < d.output_height) {
				JSAMPROW row = rgb + (size_t)d.output_scanline * *w * 3;
				jpeg_read_scanlines(&d, &row, 1);
			}
			jpeg_finish_decompress(&d);
		}
		jpeg_destroy_decompress(&d);
	} else if (format == Png) {
		png_image img = { .version = PNG_IMAGE_VERSION };
		if (png_image_begin_read_from_memory(&img, src, n)) {
			img.format = PNG_FORMAT_RGB;
			rgb = malloc(PNG_IMAGE_SIZE(img));
			if (!png_image_finish_read(&img, NULL, rgb, 0, NULL)) {
				free(rgb);
				rgb = NULL;
			}
			*w = img.width;
			*h = img.height;
		}
	}
	return rgb;
}

static void le(uint8_t *p, unsigned v, int n)
{
	for (int i = 0; i < n; i++)
		p[i] = v >> 8 * i;
}

int convert_image(int from, const uint8_t *src, size_t n, int to, buf *out)
{
	int w, h;
	uint8_t *rgb;
	if ((from != Jpeg && from != Png) || (to != Png && to != Bmp))
		return fail(NotSupported, "conversion from format %d to %d not supported", from, to);
	if (!(rgb = decode(from, src, n, &w, &h)))
		return fail(DecodingFailed, "cannot decode the image");
	if (to == Png) {
		png_image img = { .version = PNG_IMAGE_VERSION, .width = w, .height = h, .format = PNG_FORMAT_RGB };
		png_alloc_size_t size = 0;
		png_image_write_to_memory(&img, NULL, &size, 0, rgb, 0, NULL);
		out->d = malloc(size);
		if (!png_image_write_to_memory(&img, out->d, &size, 0, rgb, 0, NULL)) {
			free(rgb);
			return fail(EncodingFailed, "cannot encode PNG");
		}
		out->n = size;
	} else {
		int stride = (w * 3 + 3) & ~3;
		uint8_t head[54] = { 'B', 'M' }, pad[3] = { 0 };
		le(head + 2, 54 + stride * h, 4);
		le(head + 10, 54, 4);
		le(head + 14, 40, 4);
		le(head + 18, w, 4);
		le(head + 22, h, 4);
		le(head + 26, 1, 2);
		le(head + 28, 24, 2);
		le(head + 34, stride * h, 4);
		put(out, head, sizeof head);
		for (int y = h - 1; y >= 0; y--) {
			for (int x = 0; x < w; x++) {
				uint8_t *p = rgb + ((size_t)y * w + x) * 3, bgr[3] = { p[2], p[1], p[0] };
				put(out, bgr, 3);
			}
			put(out, pad, stride - w * 3);
		}
	}
	free(rgb);
	return OK;
}
