// Stand-in for WSE 2.0 (Microsoft.Web.Services2): the request's SOAP context and its DIME attachments.
// DimeModule, registered in the site's Web.config, unwraps a request sent as a DIME message
// (Content-Type: application/dime): its first record is the SOAP envelope, the records after it attachments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Microsoft.Web.Services2.Dime;

namespace Microsoft.Web.Services2
{
	public class SoapContext
	{
		public DimeAttachmentCollection Attachments { get; } = new DimeAttachmentCollection();
	}

	public static class RequestSoapContext
	{
		internal const string Key = "Microsoft.Web.Services2.SoapContext";

		/// <summary>The current request's context; a plain SOAP request has no attachments.</summary>
		public static SoapContext Current => HttpContext.Current?.Items[Key] as SoapContext ?? new SoapContext();
	}
}

namespace Microsoft.Web.Services2.Dime
{
	public class DimeAttachment
	{
		public DimeAttachment(byte[] data) { this.Stream = new MemoryStream(data, false); }

		public int ChunkSize => 4096;
		public Stream Stream { get; }
	}

	public class DimeAttachmentCollection
	{
		readonly List<DimeAttachment> items = new List<DimeAttachment>();
		public int Count => this.items.Count;
		public DimeAttachment this[int index] => this.items[index];
		public void Add(DimeAttachment attachment) => this.items.Add(attachment);
	}

	/// <summary>Hands the DIME message's envelope on as the request body and keeps its attachments.</summary>
	public class DimeModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.BeginRequest += (sender, e) =>
			{
				HttpContext context = ((HttpApplication)sender).Context;
				if (!(context.Request.ContentType ?? "").StartsWith("application/dime", StringComparison.OrdinalIgnoreCase))
					return;
				context.Request.ContentType = "text/xml; charset=utf-8";
				context.Request.Filter = new DimeFilter(context.Request.Filter, context);
			};
		}

		public void Dispose() { }

		/// <summary>Reads the DIME records of a stream: each record's data, chunks joined.</summary>
		public static List<byte[]> ReadRecords(Stream input)
		{
			List<byte[]> records = new List<byte[]>();
			MemoryStream chunks = null;
			byte[] header = new byte[12];
			while (ReadFully(input, header, 12))
			{
				bool chunked = (header[0] & 0x01) != 0;
				int optionsLength = header[2] << 8 | header[3];
				int idLength = header[4] << 8 | header[5];
				int typeLength = header[6] << 8 | header[7];
				int dataLength = header[8] << 24 | header[9] << 16 | header[10] << 8 | header[11];
				Field(input, optionsLength);
				Field(input, idLength);
				Field(input, typeLength);
				byte[] data = Field(input, dataLength);
				chunks = chunks ?? new MemoryStream();
				chunks.Write(data, 0, data.Length);
				if (!chunked)
				{
					records.Add(chunks.ToArray());
					chunks = null;
				}
				if ((header[0] & 0x02) != 0)
					break;
			}
			return records;
		}

		static byte[] Field(Stream input, int length)
		{
			byte[] data = new byte[length];
			if (!ReadFully(input, data, length))
				throw new InvalidDataException("The DIME message ends early.");
			ReadFully(input, new byte[(4 - length % 4) % 4], (4 - length % 4) % 4);
			return data;
		}

		static bool ReadFully(Stream input, byte[] buffer, int length)
		{
			int read = 0, n;
			while (read < length && (n = input.Read(buffer, read, length - read)) > 0)
				read += n;
			return read == length;
		}
	}

	/// <summary>On its first read, parses the DIME records of the original stream and serves the envelope.</summary>
	class DimeFilter : Stream
	{
		readonly Stream original;
		readonly HttpContext context;
		Stream envelope;

		public DimeFilter(Stream original, HttpContext context)
		{
			this.original = original;
			this.context = context;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (this.envelope == null)
			{
				List<byte[]> records = DimeModule.ReadRecords(this.original);
				SoapContext soap = new SoapContext();
				for (int i = 1; i < records.Count; i++)
					soap.Attachments.Add(new DimeAttachment(records[i]));
				this.context.Items[RequestSoapContext.Key] = soap;
				this.envelope = new MemoryStream(records.Count > 0 ? records[0] : new byte[0]);
			}
			return this.envelope.Read(buffer, offset, count);
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	}
}
