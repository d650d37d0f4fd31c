/*
 * A WCF message encoding that wraps another encoding and puts every message it writes inside GZip.
 * The binding element hands itself to the transport, its factory builds one shared encoder, and
 * that encoder works in both buffered and streamed modes. On the read side it decompresses into
 * memory before passing the message to the inner encoder, and on the write side it lets the inner
 * encoder write into a GZip stream.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.ServiceModel.Channels;

namespace VALNEVIK.Huxley.Library.ServiceModel
{
    /// <summary>
    /// Compresses the messages of an inner message encoding with GZip.
    /// </summary>
    public class GZipMessageEncodingBindingElement : MessageEncodingBindingElement
    {
        private readonly MessageEncodingBindingElement _innerBindingElement;

        public GZipMessageEncodingBindingElement(MessageEncodingBindingElement innerBindingElement)
        {
            _innerBindingElement = innerBindingElement;
        }

        public override MessageVersion MessageVersion
        {
            // The message version belongs to the inner element, so both getting and setting it
            // pass straight through.
            get { return _innerBindingElement.MessageVersion; }
            set { _innerBindingElement.MessageVersion = value; }
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return new GZipMessageEncoderFactory(_innerBindingElement.CreateMessageEncoderFactory());
        }

        public override BindingElement Clone()
        {
            // The inner element is cloned too, so a clone does not share settings with the
            // original.
            return new GZipMessageEncodingBindingElement((MessageEncodingBindingElement)_innerBindingElement.Clone());
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            // Adding itself to the binding parameters is how a WCF transport below finds this
            // encoding and uses its encoder factory instead of a default one.
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelFactory<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            return context.CanBuildInnerChannelListener<TChannel>();
        }
    }

    internal class GZipMessageEncoderFactory : MessageEncoderFactory
    {
        private readonly MessageEncoder _encoder;

        public GZipMessageEncoderFactory(MessageEncoderFactory innerFactory)
        {
            // One encoder is built per factory and handed out on every request for Encoder.
            _encoder = new GZipMessageEncoder(innerFactory.Encoder);
        }

        public override MessageEncoder Encoder
        {
            get { return _encoder; }
        }

        public override MessageVersion MessageVersion
        {
            get { return _encoder.MessageVersion; }
        }
    }

    internal class GZipMessageEncoder : MessageEncoder
    {
        private const string GZipContentType = "application/x-gzip";
        private readonly MessageEncoder _innerEncoder;

        public GZipMessageEncoder(MessageEncoder innerEncoder)
        {
            _innerEncoder = innerEncoder;
        }

        public override string ContentType
        {
            // Both sides report the same GZip content type, so client and service must both use
            // this encoding.
            get { return GZipContentType; }
        }

        public override string MediaType
        {
            get { return GZipContentType; }
        }

        public override MessageVersion MessageVersion
        {
            get { return _innerEncoder.MessageVersion; }
        }

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            // The whole buffer is decompressed into a new stream before the buffer goes back to
            // the manager, so returning it here is safe. The incoming content type is passed on
            // but never checked.
            var message = ReadMessage(new MemoryStream(buffer.Array, buffer.Offset, buffer.Count, false), int.MaxValue, contentType);
            bufferManager.ReturnBuffer(buffer.Array);
            return message;
        }

        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
        {
            var decompressed = new MemoryStream();

            // Disposing the GZipStream also closes the stream it reads from.
            using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress))
            {
                gzipStream.CopyTo(decompressed);
            }

            // Position goes back to 0 so the inner encoder reads the decompressed message from its
            // start.
            decompressed.Position = 0;
            // The inner encoder receives its own content type, because the one on the wire is the
            // GZip one.
            return _innerEncoder.ReadMessage(decompressed, maxSizeOfHeaders, _innerEncoder.ContentType);
        }

        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            var compressed = new MemoryStream();
            WriteMessage(message, compressed);

            // TakeBuffer may return a larger array. For example, an offset of 4 and 100 compressed
            // bytes needs at least 104 bytes, with the data at 4 to 103 and the segment covering
            // just those 100.
            var buffer = bufferManager.TakeBuffer(messageOffset + (int)compressed.Length);
            // GetBuffer avoids copying the stream, but its array may be longer than the data, so
            // only Length bytes are copied.
            Array.Copy(compressed.GetBuffer(), 0, buffer, messageOffset, compressed.Length);
            return new ArraySegment<byte>(buffer, messageOffset, (int)compressed.Length);
        }

        public override void WriteMessage(Message message, Stream stream)
        {
            // leaveOpen keeps the caller's stream open, and disposing the GZipStream writes the
            // GZip trailer.
            using (var gzipStream = new GZipStream(stream, CompressionMode.Compress, true))
            {
                _innerEncoder.WriteMessage(message, gzipStream);
            }
        }
    }
}
