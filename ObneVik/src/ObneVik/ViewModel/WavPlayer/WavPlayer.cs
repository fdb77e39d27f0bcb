/*
 * Declares a callback that receives a data pointer and a size, and two wave sample formats.
 */
using System;

namespace ObneVik.ViewModel.WavPlayer {
	public delegate void BufferFillEventHandler(IntPtr data, int size);

	public enum WaveFormats {
		/// <summary>
		/// The explicit values 1 and 3 match the WAVE format tags for PCM and IEEE float samples.
		/// </summary>
		Pcm = 1,
		Float = 3
	}
}
