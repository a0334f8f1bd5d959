/*
 * Keeps an in-memory list of color schemes mirrored from the preference object service, where each
 * scheme is stored under one of two class names and keyed by its title. The constructor fills the
 * list through LoadColorSchemes. DeleteScheme and SaveScheme write to the service and then rebuild
 * the whole list, so the lookups by title and the ColorSchemes property read only that cached
 * list. The two static loaders skip the cache and read one stored scheme straight from the
 * service.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Handles color scheme persistance.
    /// </summary>
    internal sealed class ColorSchemeManager
    {
        /// <summary>
        /// These names are the two store categories. An identifier is a class name plus a title, so
        /// a categorical and a continuous scheme with the same title are separate entries.
        /// </summary>
        internal const string CategoricalColorSchemeClassName = "CategoricalColorSchemes";
        internal const string ContinuousColorSchemeClassName = "ContinuousColorSchemes";
        private PreferenceObjectService prefService;
        /// <summary>
        /// Cache rebuilt from the store by LoadColorSchemes after every save or delete. The lookup
        /// methods and ColorSchemes read nothing else.
        /// </summary>
        private List<ColorScheme> colorSchemes = new List<ColorScheme>();

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ColorSchemeManager(IServiceProvider serviceProvider)
        {
            // If no service is returned, prefService stays null and LoadSchemes returns early, so
            // the list stays empty.
            prefService = serviceProvider.GetService<PreferenceObjectService>();
            LoadColorSchemes();
        }

        private void LoadColorSchemes()
        {
            // Clearing first makes a reload replace the cached entries instead of appending
            // duplicates to them.
            colorSchemes.Clear();
            LoadSchemes();
        }

        /// <summary>
        /// Gets a categorical ColorScheme with the given title. If no scheme exists with the title, null is returned.
        /// </summary>
        public CategoricalColorScheme GetCategoricalSchemeByTitle(string title)
        {
            // Returns the first entry that matches both the title and the type. A continuous
            // scheme with the same title is skipped, and the search goes on.
            foreach (ColorScheme scheme in colorSchemes)
            {
                if (scheme.Title != title)
                {
                    continue;
                }
                if (scheme as CategoricalColorScheme != null)
                {
                    return (CategoricalColorScheme)scheme;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a continuous ColorScheme with the given title. If no scheme exists with the title, null is returned.
        /// </summary>
        public ContinuousColorScheme GetContinuousSchemeByTitle(string title)
        {
            foreach (ColorScheme scheme in colorSchemes)
            {
                if (scheme.Title != title)
                {
                    continue;
                }
                if (scheme as ContinuousColorScheme != null)
                {
                    return (ContinuousColorScheme)scheme;
                }
            }
            return null;
        }

        /// <summary>
        /// Get all ColorSchemes.
        /// </summary>
        public IList<ColorScheme> ColorSchemes
        {
            // Exposes the live list, not a copy. Entries added through it never reach the store
            // and are dropped at the next reload.
            get { return colorSchemes; }
        }

        /// <summary>
        /// Deletes a scheme.
        /// </summary>
        public void DeleteScheme(ColorScheme scheme)
        {
            // The identifier uses the scheme's current Title, which must equal its stored key. An
            // object of neither subclass removes nothing, but the list is still reloaded.
            if (scheme as CategoricalColorScheme != null)
            {
                var prefObj = new PreferenceObject<CategoricalColorScheme>(new PreferenceObjectIdentifier(CategoricalColorSchemeClassName, scheme.Title), (CategoricalColorScheme)scheme);
                prefService.Remove(prefObj);
            }
            else if (scheme as ContinuousColorScheme != null)
            {
                var prefObj = new PreferenceObject<ContinuousColorScheme>(new PreferenceObjectIdentifier(ContinuousColorSchemeClassName, scheme.Title), (ContinuousColorScheme)scheme);
                prefService.Remove(prefObj);
            }
            LoadColorSchemes();
        }

        /// <summary>
        /// Saves a new scheme.
        /// </summary>
        public void SaveScheme(ColorScheme scheme)
        {
            // Stored under its class name and Title. The reload that follows makes the new scheme
            // visible to the lookup methods.
            if (scheme as CategoricalColorScheme != null)
            {
                var prefId = new PreferenceObjectIdentifier(CategoricalColorSchemeClassName, scheme.Title);
                prefService.Add(new PreferenceObject<CategoricalColorScheme>(prefId, (CategoricalColorScheme)scheme));
            }
            else if (scheme as ContinuousColorScheme != null)
            {
                var prefId = new PreferenceObjectIdentifier(ContinuousColorSchemeClassName, scheme.Title);
                prefService.Add(new PreferenceObject<ContinuousColorScheme>(prefId, (ContinuousColorScheme)scheme));
            }
            LoadColorSchemes();
        }

        /// <summary>
        /// Checks if a title is taken by another scheme.
        /// </summary>
        public bool SchemeTitleExists(string title)
        {
            // Checks the store under both class names, then the cached list. A title used by
            // either kind of scheme therefore counts as taken.
            var prefId = new PreferenceObjectIdentifier(CategoricalColorSchemeClassName, title);
            if (prefService.Exists(prefId))
                return true;

            prefId = new PreferenceObjectIdentifier(ContinuousColorSchemeClassName, title);
            if (prefService.Exists(prefId))
                return true;

            foreach (ColorScheme schemes in this.colorSchemes)
            {
                if (schemes.Title == title)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the color scheme.
        /// </summary>
        public void UpdateScheme(ColorScheme existing, ColorScheme newScheme)
        {
            // Deleting before saving means a renamed scheme leaves no entry under its old title.
            // Each step reloads, so the list is rebuilt twice.
            DeleteScheme(existing);
            SaveScheme(newScheme);
        }

        private void LoadSchemes()
        {
            if (prefService == null)
                return;

            // Categorical schemes are added before continuous ones. Each cached entry is the
            // result of Copy() with its Title set from the identifier name, so the cached title
            // always matches the key that DeleteScheme and SaveScheme rebuild.
            var schemes = prefService.GetObjects<CategoricalColorScheme>(CategoricalColorSchemeClassName);
            foreach (var scheme in schemes)
            {
                ColorScheme newScheme = scheme.Value.Copy();
                newScheme.Title = scheme.Id.Name;
                this.colorSchemes.Add(newScheme);
            }

            var continuousSchemes = prefService.GetObjects<ContinuousColorScheme>(ContinuousColorSchemeClassName);
            foreach (var scheme in continuousSchemes)
            {
                ColorScheme newScheme = scheme.Value.Copy();
                newScheme.Title = scheme.Id.Name;
                this.colorSchemes.Add(newScheme);
            }
        }

        /// <summary>
        /// Loads a categorical color scheme for the given title.
        /// </summary>
        public static CategoricalColorScheme LoadCategoricalColorScheme(string title, IServiceProvider serviceProvider)
        {
            // Reads the store directly and returns the stored Value as it is, with no Copy and no
            // title reset. Returns null when no entry exists under the title.
            CategoricalColorScheme scheme = null;
            var prefService = serviceProvider.GetService<PreferenceObjectService>();
            var prefId = new PreferenceObjectIdentifier(CategoricalColorSchemeClassName, title);
            if (prefService.Exists(prefId))
            {
                scheme = prefService.GetObject<CategoricalColorScheme>(prefId).Value;
            }
            return scheme;
        }

        /// <summary>
        /// Loads a continuous color scheme for the given title.
        /// </summary>
        public static ContinuousColorScheme LoadContinuousColorScheme(string title, IServiceProvider serviceProvider)
        {
            ContinuousColorScheme scheme = null;
            var prefService = serviceProvider.GetService<PreferenceObjectService>();
            var prefId = new PreferenceObjectIdentifier(ContinuousColorSchemeClassName, title);
            if (prefService.Exists(prefId))
            {
                scheme = prefService.GetObject<ContinuousColorScheme>(prefId).Value;
            }
            return scheme;
        }
    }
}
