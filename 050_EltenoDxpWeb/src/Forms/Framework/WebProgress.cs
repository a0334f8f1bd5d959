/*
 * Takes a read-only snapshot of a MonitorableProgress tree for display and turns it into a
 * JsonBundle for the client. The constructor records the main titles and status, looks up the
 * subtask of the first running deepest progress, and then either keeps the caller's text lines or
 * builds a recursive SubProgress tree from the visible children. Subtask lookup asks an
 * ILengthOfSubtask for a threshold: the forms variant keeps a per-progress value that halves after
 * each miss and resets after each hit, while the web variant always returns the default. Equality
 * and hashing cover the displayed fields so two snapshots can be compared by content.
 */
using Elteno.Dxp.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Framework
{
	internal sealed class WebProgress
	{
		/// <summary>
		/// Filled only when useTextLayout is false; in text layout it stays an empty list, never
		/// null.
		/// </summary>
		private readonly List<SubProgress> subProgresses;
		private readonly bool useTextLayout;

		public bool UserCancelling { get; }
		public bool IsOwner { get; }
		/// <summary>
		/// Set only in text layout and null otherwise; web snapshots always pass null here, so it
		/// is null for them in both layouts.
		/// </summary>
		public List<string> SubtaskTexts { get; }
		public string Description { get; }
		public string Title { get; }
		/// <summary>
		/// Part of equality, so snapshots of different progresses never compare equal even when
		/// every text matches.
		/// </summary>
		private Guid MainProgressId { get; }
		private MonitorableProgress.Status Status { get; }
		private string FirstRunningDeepestDescription { get; }
		private string FirstRunningDeepestTitle { get; }

		/// <summary>
		/// Threshold state lives in the passed LengthOfSubtaskForms, so halving carries over
		/// between snapshots only when the caller reuses the same instance.
		/// </summary>
		internal static WebProgress CreateForForms(
			MonitorableProgress mainProgress,
			List<string> newTexts, LengthOfSubtaskForms lengthOfSubtask, bool userCancelling)
		{
			return new WebProgress(mainProgress, newTexts, lengthOfSubtask, userCancelling, true);
		}
		internal static WebProgress CreateForWeb(MonitorableProgress progress)
		{
			// A null progress yields a null snapshot instead of an exception.
			if (progress == null)
				return null;
			// MonitorableProgress records no initiator: every progress is started by this
			// client's own application thread, so the web snapshot is owned as the forms one is.
			var isProgressOwner = true;
			// The web path derives userCancelling from the progress's canceled state, while forms
			// callers supply it.
			return new WebProgress(progress, null, new LengthOfSubTaskWeb(), progress.IsCanceled(), isProgressOwner);
		}

		private WebProgress(
			MonitorableProgress mainProgress, List<string> newTexts, ILengthOfSubtask lengthOfSubtask,
			bool userCancelling, bool isProgressOwner
		)
		{
			Title = mainProgress.Title ?? string.Empty;
			Description = mainProgress.Description ?? string.Empty;
			UserCancelling = userCancelling;
			IsOwner = isProgressOwner;
			MainProgressId = mainProgress.Id;

			string title;
			string description;
			Subtask subtask;
			// When no visible child is running, the subtask is read from the main progress itself.
			GetSubtaskInformation(GetFirstRunningDeepestSubProgress(mainProgress) ?? mainProgress, lengthOfSubtask,
				out title, out description, out subtask);
			FirstRunningDeepestTitle = title;
			FirstRunningDeepestDescription = description;
			subProgresses = new List<SubProgress>();
			var visualChildren = mainProgress.VisibleChildren;
			// Example: UseTextLayout false with three visible children builds three SubProgress
			// trees and leaves SubtaskTexts null; zero visible children forces text layout.
			useTextLayout = mainProgress.UseTextLayout || visualChildren.Count == 0;
			if (!useTextLayout)
			{
				foreach (var subProgress in visualChildren)
					subProgresses.Add(new SubProgress(subProgress, lengthOfSubtask));
			}
			else
			{
				SubtaskTexts = newTexts;
			}
			Status = mainProgress.GetStatus();
		}

		private static MonitorableProgress GetFirstRunningDeepestSubProgress(
			MonitorableProgress progress)
		{
			// Only running visible children count, and the first in VisibleChildren order wins;
			// the search descends until a running node has no running visible children. Example:
			// main, then running A, then running C with no running children, yields C; main with
			// no running children yields null.
			var firstRunningChildren = progress.VisibleChildren
				.Where(p => p.IsRunning)
				.ToList();
			if (!firstRunningChildren.Any())
				return null;
			var firstRunningChild = firstRunningChildren.First();
			return GetFirstRunningDeepestSubProgress(firstRunningChild) ?? firstRunningChild;
		}

		private static void GetSubtaskInformation(
			MonitorableProgress progress, ILengthOfSubtask lengthOfSubtask,
			out string subtaskTitle, out string subtaskDescription, out Subtask subtask
		)
		{
			// Both texts are empty strings when no subtask is found, so the snapshot fields are
			// never null.
			subtask = GetSubtask();
			if (subtask == null)
			{
				subtaskTitle = string.Empty;
				subtaskDescription = string.Empty;
				return;
			}

			subtaskTitle = subtask.Title;
			subtaskDescription = subtask.ProgressDescription;

			Subtask GetSubtask()
			{
				// GetThreshold runs before Reset or MakeThresholdShorter, which in the forms
				// variant creates the dictionary entry that the halving step needs; dividing a
				// missing key would throw.
				var found = progress.TopMostLongLivedOperation(lengthOfSubtask.GetThreshold(progress));
				if (found != null)
				{
					// For scoped subtasks a begun subtask with the same name is logged inside 
					// the scope. We display the scope then.
					if (found.ParentScope != null && found.ParentScope.Title == found.Title)
					{
						found = found.ParentScope;
					}

					lengthOfSubtask.Reset(progress);
					return found;
				}

				// Each miss halves the forms threshold: 512, 256, 128 and so on, reaching 0 after
				// ten misses in a row, where it stays until a hit resets it.
				lengthOfSubtask.MakeThresholdShorter(progress);
				return null;
			}
		}

		public static bool operator !=(WebProgress a, WebProgress b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Delegates to ==, so null or any non-WebProgress object gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			WebProgress a = obj as WebProgress;
			if (a == null)
			{
				return false;
			}
			else
			{
				return a == this;
			}
		}

		/// <summary>
		/// Hashes the same fields that == compares, so equal snapshots hash alike; a null
		/// SubtaskTexts adds nothing.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = Description != null ? Description.GetHashCodeOrdinal() : 0;
			hash = (hash * 397) + (Title != null ? Title.GetHashCodeOrdinal() : 0);
			hash = (hash * 397) + MainProgressId.GetHashCode();
			if (SubtaskTexts != null)
			{
				foreach (string subtaskText in SubtaskTexts)
					hash = (hash * 397) + subtaskText.GetHashCodeOrdinal();
			}
			hash = (hash * 397) + useTextLayout.GetHashCode();
			hash = (hash * 397) + Status.GetHashCode();
			hash = (hash * 397) + (FirstRunningDeepestDescription != null ? FirstRunningDeepestDescription.GetHashCodeOrdinal() : 0);
			hash = (hash * 397) + (FirstRunningDeepestTitle != null ? FirstRunningDeepestTitle.GetHashCodeOrdinal() : 0);
			foreach (var child in subProgresses)
				hash = (hash * 397) + child.GetHashCode();
			return hash;
		}

		public static bool operator ==(WebProgress a, WebProgress b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			else if ((ReferenceEquals(a, null)) || (ReferenceEquals(b, null)))
			{
				return false;
			}
			else
			{
				// UserCancelling and IsOwner are neither compared here nor hashed, so snapshots
				// that differ only in them are equal.
				if (a.Title == b.Title &&
					a.Description == b.Description &&
					a.useTextLayout == b.useTextLayout &&
					a.Status == b.Status &&
					a.FirstRunningDeepestDescription == b.FirstRunningDeepestDescription &&
					a.FirstRunningDeepestTitle == b.FirstRunningDeepestTitle &&
					a.MainProgressId == b.MainProgressId
					)
				{
					// Counting null as -1 keeps a null list apart from an empty one: null against
					// an empty list gives -1 and 0, so they are unequal.
					var count = a.SubtaskTexts?.Count ?? -1;
					var otherCount = b.SubtaskTexts?.Count ?? -1;
					if (count != otherCount)
						return false;
					if (count > 0)
					{
						for (var i = 0; i < a.SubtaskTexts.Count; i++)
						{
							if (a.SubtaskTexts[i] != b.SubtaskTexts[i])
								return false;
						}
					}
					if (a.subProgresses.Count != b.subProgresses.Count)
						return false;
					// Child snapshots must match in the same order; the same children in another
					// order are unequal.
					for (var i = 0; i < a.subProgresses.Count; i++)
					{
						if (a.subProgresses[i] != b.subProgresses[i])
							return false;
					}
					return true;
				}
				return false;
			}
		}

		internal sealed class LengthOfSubtaskForms : ILengthOfSubtask
		{
			/// <summary>
			/// One threshold entry per progress object, looked up through ReferenceEqualityComparer
			/// and kept for the lifetime of this instance unless cleared.
			/// </summary>
			private readonly Dictionary<MonitorableProgress, int> lengthOfSubtask = new Dictionary<MonitorableProgress, int>(ReferenceEqualityComparer<MonitorableProgress>.Default);

			public int GetThreshold(MonitorableProgress progress)
			{
				int maxLength;
				if (!lengthOfSubtask.TryGetValue(progress, out maxLength))
				{
					// The first lookup for a progress stores and returns the default of 512.
					maxLength = DefaultLengthOfSubtaskInMilliseconds;
					lengthOfSubtask[progress] = maxLength;
				}

				return maxLength;
			}

			public void Reset(MonitorableProgress progress)
			{
				lengthOfSubtask[progress] = DefaultLengthOfSubtaskInMilliseconds;
			}

			public void MakeThresholdShorter(MonitorableProgress progress)
			{
				// Integer division, so an odd value rounds down, as 1 becomes 0.
				lengthOfSubtask[progress] /= 2;
			}

			/// <summary>
			/// After clearing, every progress starts again at the default.
			/// </summary>
			public void Clear()
			{
				lengthOfSubtask.Clear();
			}
		}

		private const int DefaultLengthOfSubtaskInMilliseconds = 512;

		private sealed class LengthOfSubTaskWeb : ILengthOfSubtask
		{
			/// <summary>
			/// Stateless: every lookup gets the default and the other calls do nothing, so earlier
			/// misses never shorten a web threshold.
			/// </summary>
			public int GetThreshold(MonitorableProgress progress)
			{
				return DefaultLengthOfSubtaskInMilliseconds;
			}

			public void Reset(MonitorableProgress progress)
			{
			}

			public void MakeThresholdShorter(MonitorableProgress progress)
			{
			}
		}

		private interface ILengthOfSubtask
		{
			int GetThreshold(MonitorableProgress progress);
			void Reset(MonitorableProgress progress);
			void MakeThresholdShorter(MonitorableProgress progress);
		}

		/// <summary>
		/// One node of the snapshot tree, holding display fields of a visible child progress and
		/// snapshots of its own visible children.
		/// </summary>
		private class SubProgress
		{
			private readonly List<SubProgress> subProgresses;
			private string SubtaskTitle { get; }
			private string SubtaskDescription { get; }
			private string ProgressTitle { get; }
			private MonitorableProgress.Status Status { get; }
			/// <summary>
			/// Truncated to whole seconds, as 2.9 becomes 2; since == compares it, a running
			/// child's snapshot changes as each new second is reached.
			/// </summary>
			private int SecondsSinceStart { get; }
			private int? PercentCompleted { get; }
			private string UserMessageOverride { get; }

			[SuppressMessage("DocumentationDX", "DocumentationDXHeaderRule", Justification = "Missing licences")]
			public SubProgress(
				MonitorableProgress subProgress,
				ILengthOfSubtask lengthOfSubtask)
			{
				ProgressTitle = subProgress.Title ?? string.Empty;
				// Each node runs its own subtask lookup, so in the forms variant every node keeps
				// its own threshold entry.
				GetSubtaskInformation(subProgress, lengthOfSubtask, out string title, 
					out string description, out Subtask subtask);
				SubtaskTitle = title; 
				SubtaskDescription = description;
				PercentCompleted = GetPercentCompleted(subtask);
				SecondsSinceStart = (int)subProgress.Elapsed.TotalSeconds;
				Status = subProgress.GetStatus();
				UserMessageOverride = subProgress.UserMessageOverride;
				subProgresses = new List<SubProgress>();
				// Recurses over the whole visible subtree, so deep trees yield equally deep
				// snapshots and bundles.
				foreach (var progress in subProgress.VisibleChildren)
					subProgresses.Add(new SubProgress(progress, lengthOfSubtask));
			}
			public static bool operator !=(SubProgress a, SubProgress b)
			{
				return !(a == b);
			}

			public override bool Equals(object obj)
			{
				SubProgress a = obj as SubProgress;
				if (a == null)
				{
					return false;
				}
				else
				{
					return a == this;
				}
			}

			public override int GetHashCode()
			{
				int hash = ProgressTitle != null ? ProgressTitle.GetHashCodeOrdinal() : 0;
				hash = (hash * 397) + (SubtaskTitle != null ? SubtaskTitle.GetHashCodeOrdinal() : 0);
				hash = (hash * 397) + (SubtaskDescription != null ? SubtaskDescription.GetHashCodeOrdinal() : 0);
				hash = (hash * 397) + (PercentCompleted.HasValue ? PercentCompleted.Value.GetHashCode() : 0);
				hash = (hash * 397) + SecondsSinceStart.GetHashCode();
				hash = (hash * 397) + Status.GetHashCode();
				hash = (hash * 397) + (UserMessageOverride != null ? UserMessageOverride.GetHashCodeOrdinal() : 0);
				foreach (var child in subProgresses)
					hash = (hash * 397) + child.GetHashCode();
				return hash;
			}

			public static bool operator ==(SubProgress a, SubProgress b)
			{
				if (ReferenceEquals(a, b))
				{
					return true;
				}
				else if ((ReferenceEquals(a, null)) || (ReferenceEquals(b, null)))
				{
					return false;
				}
				else
				{
					// Compares every display field, then the children in order, mirroring
					// GetHashCode.
					if (a.ProgressTitle == b.ProgressTitle && 
						a.SubtaskTitle == b.SubtaskTitle && 
						a.SubtaskDescription == b.SubtaskDescription && 
						a.PercentCompleted == b.PercentCompleted && 
						a.SecondsSinceStart == b.SecondsSinceStart && 
						a.Status == b.Status && 
						a.UserMessageOverride == b.UserMessageOverride)
					{
						if (a.subProgresses.Count != b.subProgresses.Count)
							return false;
						for (var i = 0; i < a.subProgresses.Count; i++)
						{
							if (a.subProgresses[i] != b.subProgresses[i])
								return false;
						}
						return true;
					}
					return false;
				}
			}

			[SuppressMessage("DocumentationDX", "DocumentationDXHeaderRule", Justification = "Missing licences")]
			[SuppressMessage("DocumentationDX", "DocumentationDXTextRule", Justification = "Missing licences")]
			private static int? GetPercentCompleted(Subtask subtask)
			{
				// Null for a null subtask or any subtask that is not a DeterminateSubtask.
				return (subtask as DeterminateSubtask)?.ProgressPercentage;
			}

			[SuppressMessage("DocumentationDX", "DocumentationDXHeaderRule", Justification = "Missing licences")]
			public JsonBundle ToBundle()
			{
				var subTasksBundles = new List<JsonBundle>();

				foreach (var child in subProgresses)
					subTasksBundles.Add(child.ToBundle());

				return new JsonBundle
				{
					["progressTitle"] = ProgressTitle,
					["subtaskTitle"] = SubtaskTitle,
					["subtaskDescription"] = SubtaskDescription,
					["secondsSinceStart"] = SecondsSinceStart,
					["status"] = Status,
					["percentCompleted"] = PercentCompleted,
					["subProgresses"] = subTasksBundles,
					["userMessageOverride"] = UserMessageOverride
				};
			}
		}

		[SuppressMessage("DocumentationDX", "DocumentationDXHeaderRule", Justification = "Missing licences")]
		public JsonBundle ToBundle()
		{
			// subTaskText is null whenever the snapshot uses the tree layout.
			var progressBundle = new JsonBundle
			{
				["status"] = Status,
				["title"] = Title,
				["description"] = Description,
				["firstRunningDeepestDescription"] = FirstRunningDeepestDescription,
				["firstRunningDeepestTitle"] = FirstRunningDeepestTitle,
				["subTaskText"] = SubtaskTexts,
				["userCancelling"] = UserCancelling,
				["isOwner"] = IsOwner,
				["id"] = MainProgressId
			};

			var subProgressesBundles = new List<JsonBundle>();

			foreach (var subProgress in subProgresses)
				subProgressesBundles.Add(subProgress.ToBundle());


			// The parallel-loading feature toggle is read when the bundle is built and plays no
			// part in equality.
			return new JsonBundle
			{
				["mainProgress"] = progressBundle,
				["subProgresses"] = subProgressesBundles,
				["useTextLayout"] = useTextLayout,
				["parallelToggleOn"] = FeatureToggles.ParallelDataLoadingOnDocumentLoad
			};
		}
	}
}
