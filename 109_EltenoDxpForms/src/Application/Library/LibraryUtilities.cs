/*
 * Shared helpers for library dialogs: title and keyword validation, error messages shown to the
 * user, finding a non-folder ancestor of an entry, and wrappers that run a library operation under
 * a wait cursor. Most Execute wrappers return true when the delegate completes and false when it
 * throws a library, argument, invalid-operation or cancel exception. They differ in which of those
 * faults they show to the user and which they hand back through an out parameter. Every wrapper
 * resets the cursor to the default in a finally block, whether the delegate succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.Library
{
    [DoNotUseOutsideAssembly]
    internal static class LibraryUtilities
    {
        /// <summary>
        /// Result of CheckValidTitle; the first check that fails decides which value is returned.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal enum ErrorType
        {
            NoError,
            NullOrEmpty,
            TitleTooLong,
            OnlyWhiteChars,
            ForbiddenChars,
            StartsWithSpace
        };

        #region Internal members

        /// <summary>
        /// Two dots, which CheckValidTitle rejects as ForbiddenChars, so no valid title can equal
        /// this value.
        /// </summary>
        internal const string BackFolderTitle = "..";
        internal const string DummyNodeName = "dummy";

        internal static readonly string ForbiddenTitleCharacters = LibraryEntry.Limitations.ForbiddenTitleCharacters;

        /// <summary>
        /// Every failure except TitleTooLong produces the same message that lists the forbidden
        /// characters; NoError produces an empty string.
        /// </summary>
        internal static string InvalidTitleErrorMessage(ErrorType errorType)
        {
            switch (errorType)
            {
                case ErrorType.NoError:
                    return string.Empty;
                case ErrorType.NullOrEmpty:
                    // Each & is doubled because WinForms treats a single & as an access-key prefix
                    // and would hide it.
                    return string.Format(CultureInfo.InvariantCulture, Properties.Resources.LibraryInvalidEntryTitle,
                        ForbiddenTitleCharacters.Replace("&", "&&"));
                case ErrorType.TitleTooLong:
                    return string.Format(CultureInfo.InvariantCulture, Properties.Resources.LibraryInvalidTooLongTitle);
                case ErrorType.OnlyWhiteChars:
                    return string.Format(CultureInfo.InvariantCulture, Properties.Resources.LibraryInvalidEntryTitle,
                                            ForbiddenTitleCharacters.Replace("&", "&&"));
                case ErrorType.ForbiddenChars:
                    return string.Format(CultureInfo.InvariantCulture, Properties.Resources.LibraryInvalidEntryTitle,
                        ForbiddenTitleCharacters.Replace("&", "&&"));
                case ErrorType.StartsWithSpace:
                    return string.Format(CultureInfo.InvariantCulture, Properties.Resources.LibraryInvalidEntryTitle,
                        ForbiddenTitleCharacters.Replace("&", "&&"));
                default:
                    return string.Format(CultureInfo.InvariantCulture, Properties.Resources.LibraryInvalidEntryTitle,
                        ForbiddenTitleCharacters.Replace("&", "&&"));
            }
        }

        internal static bool IsValidTitle(string title)
        {
            return CheckValidTitle(title) == ErrorType.NoError;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: null gives NullOrEmpty, ".."
        /// gives ForbiddenChars, and a title longer than MaxTitleLength gives TitleTooLong even if
        /// it also holds forbidden characters.
        /// </summary>
        internal static ErrorType CheckValidTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                return ErrorType.NullOrEmpty;
            }
            // A title made only of dots, such as "." or "...", is rejected before the length
            // check.
            if (title.Trim(new[] { '.' }).Length == 0)
            {
                return ErrorType.ForbiddenChars;
            }
            if (title.Length > LibraryEntry.Limitations.MaxTitleLength)
            {
                return ErrorType.TitleTooLong;
            }
            // Reached only by titles that contain at least one non-dot character; for example,
            // three spaces yield OnlyWhiteChars.
            if (title.Trim().Length == 0)
            {
                return ErrorType.OnlyWhiteChars;
            }
            // Every character must pass LibraryEntry.IsValidChar.
            foreach (char c in title)
            {
                if (!LibraryEntry.IsValidChar(c))
                {
                    return ErrorType.ForbiddenChars;
                }
            }
            // Only a leading space is tested here; this method does not reject trailing spaces.
            if (title.StartsWith(" ", StringComparison.OrdinalIgnoreCase))
            {
                return ErrorType.StartsWithSpace;
            }

            return ErrorType.NoError;
        }

        /// <summary>
        /// Walks the parent branch from its last element back to its first and returns the first
        /// entry that is neither a folder nor the child itself. It returns null when no such entry
        /// exists or when fetching the branch fails, after showing the error.
        /// </summary>
        internal static LibraryEntry GetClosestParent(InternalLibraryManager manager, LibraryEntry childEntry)
        {
            Robustness.ValidateArgumentNotNull("manager", manager);
            Robustness.ValidateArgumentNotNull("childEntry", childEntry);

            IList<LibraryEntry> branch = null;
            try
            {
                // No extra fields are requested, and the loop reads only Id and ItemType.
                branch = manager.GetParentBranchForEntry(childEntry.Id, LibraryEntry.Fields.None);
            }
            catch (LibraryException ex)
            {
                ShowLibraryExceptionErrorMessage(ex, ex.Message);
                return null;
            }
            // The index runs from Count - 1 down to 0; an empty branch skips the loop and returns
            // null.
            for (int index = branch.Count - 1; index >= 0; index--)
            {
                if (branch[index].ItemType.Type != InternalLibraryItemType.KnownType.Folder
                    && branch[index].Id != childEntry.Id)
                {
                    return branch[index];
                }
            }
            return null;
        }

        internal static void ShowLibraryExceptionErrorMessage(LibraryException lex)
        {
            Robustness.ValidateArgumentNotNull("lex", lex);
            ErrorDialog.ShowDialog(Properties.Resources.LibraryTitle, lex.Message, lex);
        }

        /// <summary>
        /// Accepts any exception with a separate message, whereas the overload above always shows
        /// the library exception's own message.
        /// </summary>
        internal static void ShowLibraryExceptionErrorMessage(Exception lex, string message)
        {
            Robustness.ValidateArgumentNotNull("lex", lex);
            Framework.ErrorDialog.ShowDialog(Properties.Resources.LibraryTitle, message, lex);
        }

        /// <summary>
        /// Rejects a null or empty message, formats it through Localization and shows a modal OK
        /// box with the product caption and an error icon.
        /// </summary>
        internal static void ShowErrorMessage(string message)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
            MessageBox.Show(Localization.Format(message), ProductConstants.ProductCaption, MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// Offline faults get the fixed offline text instead of the exception message; all other
        /// faults go to the error dialog.
        /// </summary>
        internal static void ShowErrorMessageIncludingOffline(LibraryException lex)
        {
            if (lex.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
            {
                ShowErrorMessage(Properties.Resources.LibraryClientOfflineMessage);
            }
            else
            {
                ShowLibraryExceptionErrorMessage(lex, lex.Message);
            }
        }

        /// <summary>
        /// ExecuteLibraryOperationHandleNotExist also calls this for insufficient-permission
        /// faults, so those appear as a missing item; the sender determines the message box
        /// options.
        /// </summary>
        internal static void ShowEntryDoesNotExistMessage(string itemTitle, Control sender)
        {
            MessageBox.Show(Localization.FormatInvariant(Properties.Resources.LibraryMissingItemMessage, itemTitle),
                Properties.Resources.LibraryTitle,
                MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1,
                MessageBoxUtilities.GetMessageBoxOptions(sender));
        }

        /// <summary>
        /// Splits on ';' and fails if any single keyword is longer than the title limit. An empty
        /// string is valid, and so are the empty pieces from doubled separators, e.g. "a;;b" yields
        /// "a", "" and "b"; the total length is not limited.
        /// </summary>
        internal static bool AreValidKeywords(string keywords)
        {
            Robustness.ValidateArgumentNotNull("keywords", keywords);
            char[] splitChar = { ';' };
            if (!string.IsNullOrEmpty(keywords))
            {
                string[] keywordsList = keywords.Split(splitChar);
                foreach (string keyword in keywordsList)
                {
                    if (keyword.Length > LibraryEntry.Limitations.MaxTitleLength)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        [DoNotUseOutsideAssembly]
        internal enum SaveStrategy
        {
            CreateNew,
            ReplaceOld
        }

        /// <summary>
        /// Reports every caught fault to the user: offline faults get the offline text, other
        /// library, argument and invalid-operation faults go to the error dialog, and cancellation
        /// returns false silently. Any other exception type propagates after the cursor is reset.
        /// </summary>
        internal static bool ExecuteLibraryOperation(Executor executor)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                executor();
                return true;
            }
            catch (LibraryException libEx)
            {
                if (libEx.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
                {
                    ShowErrorMessage(Properties.Resources.LibraryClientOfflineMessage);
                    return false;
                }
                else
                {
                    ShowLibraryExceptionErrorMessage(libEx, libEx.Message);
                    return false;
                }
            }
            catch (ArgumentException argEx)
            {
                ShowLibraryExceptionErrorMessage(argEx, argEx.Message);
                return false;
            }
            catch (InvalidOperationException iex)
            {
                ShowLibraryExceptionErrorMessage(iex, iex.Message);
                return false;
            }
            catch (CanceledException)
            {
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Same as ExecuteLibraryOperation, except that a library fault is not shown and is
        /// returned through the out parameter instead; argument and invalid-operation faults are
        /// still shown.
        /// </summary>
        internal static bool ExecuteLibraryOperationNotHandleLibraryException(Executor executor,
            out LibraryException libraryException)
        {
            libraryException = null;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                executor();
                return true;
            }
            catch (LibraryException libEx)
            {
                libraryException = libEx;
                return false;
            }
            catch (ArgumentException argEx)
            {
                ShowLibraryExceptionErrorMessage(argEx, argEx.Message);
                return false;
            }
            catch (InvalidOperationException iex)
            {
                ShowLibraryExceptionErrorMessage(iex, iex.Message);
                return false;
            }
            catch (CanceledException)
            {
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns the result of LibraryUtils.ExecuteLibraryOperationSilent; this wrapper adds only
        /// the wait cursor.
        /// </summary>
        internal static bool ExecuteLibraryOperationSilent(Executor executor)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                return LibraryUtils.ExecuteLibraryOperationSilent(executor);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Shows nothing: library faults come back through the out parameter, while argument,
        /// invalid-operation and cancel faults just return false with the out value left null.
        /// </summary>
        internal static bool ExecuteLibraryOperationSilentWithException(Executor executor,
            out LibraryException libraryException)
        {
            libraryException = null;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                executor();
                return true;
            }
            catch (LibraryException libEx)
            {
                libraryException = libEx;
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (CanceledException)
            {
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// On a library fault the exception is returned through the out parameter and also reported
        /// according to its fault code; argument and invalid-operation faults are shown, and
        /// cancellation returns false silently.
        /// </summary>
        internal static bool ExecuteLibraryOperationHandleNotExist([InstantHandle] Executor executor, string itemName,
            Control sender, out LibraryException libraryException)
        {
            libraryException = null;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                executor();
                return true;
            }
            catch (LibraryException libEx)
            {
                libraryException = libEx;
                // Insufficient permissions shows the missing-item message for itemName,
                // AnalysisLocked shows nothing, offline shows the offline text, and any other code
                // goes to the error dialog.
                switch (libEx.FaultCode)
                {
                    case LibraryExceptionFaultCode.InsufficientPermissions:
                        ShowEntryDoesNotExistMessage(itemName, sender);
                        break;
                    case LibraryExceptionFaultCode.AnalysisLocked:
                        break;
                    default:
                        if (libEx.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
                            ShowErrorMessage(Properties.Resources.LibraryClientOfflineMessage);
                        else
                            ShowLibraryExceptionErrorMessage(libEx, libEx.Message);
                        break;
                }
                return false;
            }
            catch (ArgumentException argEx)
            {
                ShowLibraryExceptionErrorMessage(argEx, argEx.Message);
                return false;
            }
            catch (InvalidOperationException iex)
            {
                ShowLibraryExceptionErrorMessage(iex, iex.Message);
                return false;
            }
            catch (CanceledException)
            {
                return false;
            }
            finally
            {
                // Runs for every outcome, including exceptions that no catch handles, so the wait
                // cursor is not left in place.
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion
    }
}
