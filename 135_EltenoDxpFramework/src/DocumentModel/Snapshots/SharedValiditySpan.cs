/*
 * Validity span used while a span is shared between sessions. It never mutates the shared
 * instance. Closing records the last generation in the current session's override map, and reads
 * check that map before falling back to the stored field.
 */
namespace Elteno.Dxp.Framework.DocumentModel.Snapshots
{
	using Elteno.Dxp.Framework.DocumentModel.State;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	[DoNotUseOutsideAssembly]
	internal class SharedValiditySpan : ValiditySpan
	{
		public SharedValiditySpan(ValiditySpan validitySpan) : base(validitySpan)
		{
		}

		protected override int ThreadSafeLastGeneration
		{
			get
			{
				int result;
				if (SessionOverrides.CurrentOverrides.ValiditySpanLastGenerationMapping.TryGetValue(this, out result))
				{
					return result;
				}
				return this.LastGeneration;
			}
		}

		public override int Close(int currentGenerationNumber)
		{
			// The session-local last generation is the current generation minus one, so closing at
			// generation 7 records 6. TryAdd fails on a second close within the same session.
			if (!SessionOverrides.CurrentOverrides.ValiditySpanLastGenerationMapping.TryAdd(this, currentGenerationNumber - 1))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to close validity span twice.");
			}
			return -1;
		}
		
		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// Unsharing copies only the stored first and last generation fields into a plain
			// ValiditySpan.
			return new ValiditySpan(this);
		}
	}
}
