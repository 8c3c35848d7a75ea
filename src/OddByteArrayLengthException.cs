using System;

/// <summary>
/// Thrown for data of odd length, which has no two equal halves to trade bytes between.
/// </summary>
public class OddByteArrayLengthException : Exception
{
    public OddByteArrayLengthException(string message) : base(message)
    {
    }
}
