namespace MeldeTro.Infrastructure.Voice;

/// <summary>Reads duration and sample rate from a PCM WAV file header.</summary>
internal static class WaveFileInfo
{
    public static (double DurationSeconds, int SampleRate) Read(string wavPath)
    {
        using var reader = new BinaryReader(File.OpenRead(wavPath));
        // Skips the 12-byte RIFF header ("RIFF", size, "WAVE") to reach the first chunk.
        reader.BaseStream.Position = 12;
        int sampleRate = 0, byteRate = 0;
        while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
        {
            var chunkId = new string(reader.ReadChars(4));
            var chunkSize = reader.ReadInt32();
            if (chunkId == "fmt ")
            {
                // Skips the audio format and channel count, two 16-bit fields read as one int.
                reader.ReadInt32();
                sampleRate = reader.ReadInt32();
                byteRate = reader.ReadInt32();
                reader.BaseStream.Position += chunkSize - 12;
            }
            else if (chunkId == "data")
            {
                // Clamped to the bytes actually present, for truncated files or placeholder sizes.
                // For example, 88200 bytes at byteRate 44100 give 2 seconds.
                var dataSize = Math.Min(chunkSize, reader.BaseStream.Length - reader.BaseStream.Position);
                return (byteRate > 0 ? (double)dataSize / byteRate : 0, sampleRate);
            }
            else
            {
                // Chunks are padded to an even length, so an odd size skips one extra byte.
                reader.BaseStream.Position += chunkSize + (chunkSize & 1);
            }
        }

        // With no data chunk, the duration is 0 and the sample rate is whatever was read.
        return (0, sampleRate);
    }
}
