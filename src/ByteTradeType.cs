/*
 * Names ten kinds of byte trade, numbered from zero in declaration order.
 */
using UnityEngine;

public enum ByteTradeType
{
    Prime,
    Composite,
    Fibonacci,
    Even,
    Odd,
    FirstHalf,
    SecondHalf,
    CenterHalf,
    OuterHalf,
    _183,
}
