/*
 * Reports a response whose computed checksum differs from the expected one, keeping both byte
 * arrays and flagging it as a receive failure for the request URI.
 */
using System;
using System.Net;

namespace Elteno.Dxp.Services.Http;

internal class HttpChecksumException : EltenoHttpClientException
{
    public byte[] ExpectedCheckSum { get; }

    public byte[] CalculatedCheckSum { get; }

    public HttpChecksumException(byte[] expectedCheckSum, byte[] calculatedCheckSum, Uri requestUri, string? requestId = null)
        : base("Check sum validation failed.", WebExceptionStatus.ReceiveFailure, requestUri, requestId)
    {
        ExpectedCheckSum = expectedCheckSum;
        CalculatedCheckSum = calculatedCheckSum;
    }
}
