/*
 * Empty SystemException subclass with only a parameterless constructor.
 */
using System;

namespace DraraNor.LiveView.API.Impl
{
    public class FakeThreadAbortException : SystemException
    {
        public FakeThreadAbortException() : base() { }
    }
}
