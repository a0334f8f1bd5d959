/*
 * Serves unary gRPC calls in process. Invoke records the full method name and serializes the
 * request through the method's own request marshaller into WrittenPayload. It passes those bytes
 * to the handler registered under the short method name. The handler's reply bytes are then
 * deserialized through the response marshaller from a ReadPayload. A handler must be registered
 * with Handle before its method is called. Streaming calls are refused.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Threading.Tasks;
using Grpc.Core;

namespace Google.Analytics.Admin.V1Beta.Tests
{
    /// <summary>
    /// An in-process Analytics Admin server behind a CallInvoker: every request and answer goes
    /// through the methods' own marshallers as bytes, and the handler for the method name answers.
    /// </summary>
    internal sealed class FakeAdminServer : CallInvoker
    {
        /// <summary>
        /// Keyed by the method's short name; each entry takes request bytes and returns reply
        /// bytes.
        /// </summary>
        private readonly Dictionary<string, Func<byte[], byte[]>> handlers = new Dictionary<string, Func<byte[], byte[]>>();

        /// <summary>Full names of the methods called, in order.</summary>
        public readonly List<string> Calls = new List<string>();

        public void Handle<TRequest>(string method, Func<byte[], TRequest> parse, Func<TRequest, Google.Protobuf.IMessage> answer)
        {
            // Registering a name again replaces its handler. The bytes are parsed into the request
            // type, answered, and the answer is serialized again.
            handlers[method] = bytes => Google.Protobuf.MessageExtensions.ToByteArray(answer(parse(bytes)));
        }

        private TResponse Invoke<TRequest, TResponse>(Method<TRequest, TResponse> method, TRequest request)
        {
            // Recorded before the handler lookup, so a call without a handler still appears in
            // Calls before the lookup throws.
            Calls.Add(method.FullName);
            var written = new WrittenPayload();
            // A marshaller may hand over a whole array through Complete(byte[]) or write through
            // the buffer writer and then call Complete(); both set Payload.
            method.RequestMarshaller.ContextualSerializer(request, written);
            return method.ResponseMarshaller.ContextualDeserializer(new ReadPayload(handlers[method.Name](written.Payload)));
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            return Invoke(method, request);
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            TResponse response = Invoke(method, request);
            // The reply already exists, so the call is returned complete: finished tasks, success
            // status, empty trailers and a dispose that does nothing.
            return new AsyncUnaryCall<TResponse>(Task.FromResult(response), Task.FromResult(new Metadata()), () => Status.DefaultSuccess, () => new Metadata(), () => { });
        }

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            throw new NotSupportedException();
        }

        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        {
            throw new NotSupportedException();
        }

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        {
            throw new NotSupportedException();
        }

        /// <summary>What a marshaller writes, as the transport would collect it.</summary>
        private sealed class WrittenPayload : SerializationContext, IBufferWriter<byte>
        {
            /// <summary>
            /// Grows on demand; length counts only the bytes committed through Advance.
            /// </summary>
            private byte[] buffer = new byte[0];
            private int length;

            public byte[] Payload { get; private set; }

            public override void Complete(byte[] payload)
            {
                Payload = payload;
            }

            /// <summary>
            /// Nothing is needed here, because the buffer grows as the writer asks for space.
            /// </summary>
            public override void SetPayloadLength(int payloadLength)
            {
            }

            public override IBufferWriter<byte> GetBufferWriter()
            {
                return this;
            }

            public override void Complete()
            {
                // Copies only the committed bytes and leaves out the unused capacity.
                Payload = new byte[length];
                Array.Copy(buffer, Payload, length);
            }

            public void Advance(int count)
            {
                length += count;
            }

            public Memory<byte> GetMemory(int sizeHint = 0)
            {
                // Grows when the free space is less than the hint, or less than 1 for a zero hint,
                // to length plus the larger of the hint and 256. From an empty buffer a zero hint
                // gives 256 bytes; with 10 bytes written and a hint of 1000, it gives 1010.
                if (buffer.Length - length < Math.Max(sizeHint, 1))
                {
                    Array.Resize(ref buffer, length + Math.Max(sizeHint, 256));
                }

                // The memory starts after the committed bytes and covers all of the free space.
                return new Memory<byte>(buffer, length, buffer.Length - length);
            }

            public Span<byte> GetSpan(int sizeHint = 0)
            {
                return GetMemory(sizeHint).Span;
            }
        }

        /// <summary>A received payload, as the transport would hand it to a marshaller.</summary>
        private sealed class ReadPayload : DeserializationContext
        {
            private readonly byte[] payload;

            public ReadPayload(byte[] payload)
            {
                this.payload = payload;
            }

            public override int PayloadLength => payload.Length;

            public override byte[] PayloadAsNewBuffer()
            {
                // A copy, so the marshaller cannot change the handler's reply bytes.
                return (byte[])payload.Clone();
            }

            public override ReadOnlySequence<byte> PayloadAsReadOnlySequence()
            {
                return new ReadOnlySequence<byte>(payload);
            }
        }
    }
}
