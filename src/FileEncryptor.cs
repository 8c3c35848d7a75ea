using System;
using System.IO;

/// <summary>
/// Packs mesh files into .cvp files and back. Packing applies the trades named by the obfuscator
/// string in order; each trade swaps the bytes at chosen positions i of the first half with those
/// at i + n/2, so unpacking applies the same trades in reverse order.
/// </summary>
public static class FileEncryptor
{
    /// <summary>
    /// One ByteTradeType number (0-9) per character.
    /// </summary>
    private static readonly string ObfuscatorString = "05739";

    public static void ValidateObfuscatorString()
    {
        foreach (char trade in ObfuscatorString)
        {
            if (!Enum.IsDefined(typeof(ByteTradeType), trade - '0'))
            {
                throw new FormatException("Obfuscator string names no trade '" + trade + "'");
            }
        }
    }

    /// <summary>
    /// Writes the packed file into a new folder of its own inside the input's folder, and returns
    /// its path.
    /// </summary>
    public static string Pack(string inputPath)
    {
        byte[] data = File.ReadAllBytes(inputPath);
        for (int i = 0; i < ObfuscatorString.Length; i++)
        {
            Trade(data, (ByteTradeType)(ObfuscatorString[i] - '0'));
        }

        string folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(inputPath)), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        string outputPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(inputPath) + ".cvp");
        File.WriteAllBytes(outputPath, data);
        return outputPath;
    }

    public static void Unpack(string inputPath, string outputPath)
    {
        byte[] data = File.ReadAllBytes(inputPath);
        for (int i = ObfuscatorString.Length - 1; i >= 0; i--)
        {
            Trade(data, (ByteTradeType)(ObfuscatorString[i] - '0'));
        }
        File.WriteAllBytes(outputPath, data);
    }

    private static void Trade(byte[] data, ByteTradeType trade)
    {
        if (data.Length % 2 != 0)
        {
            throw new OddByteArrayLengthException("Data of odd length " + data.Length + " can't be traded");
        }

        int half = data.Length / 2;
        for (int i = 0; i < half; i++)
        {
            if (Selects(trade, i, half))
            {
                (data[i], data[i + half]) = (data[i + half], data[i]);
            }
        }
    }

    private static bool Selects(ByteTradeType trade, int i, int half)
    {
        switch (trade)
        {
            case ByteTradeType.Prime:
                return i > 1 && !IsComposite(i);
            case ByteTradeType.Composite:
                return IsComposite(i);
            case ByteTradeType.Fibonacci:
                int a = 0, b = 1;
                while (a < i)
                {
                    (a, b) = (b, a + b);
                }
                return a == i;
            case ByteTradeType.Even:
                return i % 2 == 0;
            case ByteTradeType.Odd:
                return i % 2 == 1;
            case ByteTradeType.FirstHalf:
                return i < half / 2;
            case ByteTradeType.SecondHalf:
                return i >= half / 2;
            case ByteTradeType.CenterHalf:
                return i >= half / 4 && i < half / 4 + half / 2;
            case ByteTradeType.OuterHalf:
                return i < half / 4 || i >= half / 4 + half / 2;
            default:
                return i % 183 == 0;
        }
    }

    private static bool IsComposite(int i)
    {
        for (int d = 2; d * d <= i; d++)
        {
            if (i % d == 0)
            {
                return true;
            }
        }
        return false;
    }
}
