namespace Elteno.Dxp.Web.Mods
{
	using Elteno.Dxp.Application.Mods;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Provides a trigger and a means to modify <see cref="ModProperty"/>.
	/// </summary>
	internal class ModPropertyQueryContext : ModQueryContext
	{
		private readonly ModVisualization context;
		private readonly string propertyName;

		/// <summary>
		/// Constructs a query context for a property.
		/// </summary>
		/// <param name="context"> The existing visualization extension. </param>
		/// <param name="propertyName"> The property to access. </param>
		public ModPropertyQueryContext(ModVisualization context, string propertyName)
		{
			this.context = context;
			this.propertyName = propertyName;
		}

		/// <summary>
		/// Retrieves a trigger.
		/// </summary>
		/// <returns> A trigger. </returns>
		public override Trigger GetTrigger()
		{
			// The property is looked up again on every call rather than cached, so a property
			// removed after construction makes this throw instead of returning a stale trigger.
			return context.TryGetProperty(propertyName, out var property)
				? Trigger.CreatePropertyTrigger(property, ModProperty.PropertyNames.Value)
				: throw ExceptionHelper.InvalidOperation("Property '{0}' does not exist.".Printf(propertyName));
		}

		/// <summary>
		/// Modify a property on <see cref="ModVisualization"/>.
		/// </summary>
		/// <param name="args"> The arguments.</param>
		public override void Modify(JsonBundle args)
		{
			if (context.TryGetProperty(propertyName, out ModProperty property))
			{
				// A missing or null "value" entry is rejected before SetFromBundle is reached, so
				// a property can never be cleared to null through this path.
				if (args.GetObject("value") == null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to set null value on mod property.");
				}

				property.SetFromBundle(args);
			}
			else
			{
				throw ExceptionHelper.InvalidOperation("Property '{0}' does not exist.".Printf(propertyName));
			}
		}

		/// <summary>
		/// Reads a property.
		/// </summary>
		/// <returns> A value. </returns>
		public override JsonBundle Read()
		{
			if (context.TryGetProperty(propertyName, out var property))
			{
				// The name is added first and WriteToBundle then fills in the rest of the same
				// bundle.
				var args = new JsonBundle()
					.Add("name", property.Name);
				property.WriteToBundle(args);
				return args;
			}

			// Reading a property that does not exist is an error, never an empty bundle.
			throw ExceptionHelper.InvalidOperation("Property '{0}' does not exist.".Printf(propertyName));
		}
	}
}
