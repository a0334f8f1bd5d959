/*
 * Builds an immutable linked chain of node and property entries for a streaming update; printing
 * starts at the newest entry and ends at an empty terminator.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
	internal abstract class StreamingTriggerTrace
	{
		public static StreamingTriggerTrace Push(StreamingTriggerTrace trace, DocumentNode node,
			PropertyName propertyName)
		{
			// A null trace turns tracing off, so pushes allocate nothing; tracing starts from a
			// StreamingTriggerTraceEmpty.
			if (trace == null)
				return null;
			return new StreamingTriggerTraceCons(trace, node, propertyName);
		}
	}

	internal sealed class StreamingTriggerTraceCons : StreamingTriggerTrace
	{
		private readonly StreamingTriggerTrace trace;
		private readonly DocumentNode node;
		private readonly PropertyName propertyName;

		public StreamingTriggerTraceCons(StreamingTriggerTrace trace, DocumentNode node, PropertyName propertyName)
		{
			this.trace = trace;
			this.node = node;
			this.propertyName = propertyName;
		}

		public override string ToString()
		{
			// Example: pushing Width for a node of type A.B onto an empty trace prints "Width A.B"
			// plus a newline, followed by the text of the older entries.
			return propertyName.Internals.Name + " " + node.GetType().FullName + System.Environment.NewLine +
			       trace.ToString();
		}
	}

	internal sealed class StreamingTriggerTraceEmpty : StreamingTriggerTrace
	{
		public StreamingTriggerTraceEmpty()
		{
		}

		public override string ToString()
		{
			return string.Empty;
		}
	}
}
