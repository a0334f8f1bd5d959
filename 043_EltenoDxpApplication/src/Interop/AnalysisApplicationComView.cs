using System;
using Elteno.Dxp.Framework.ApplicationModel;
using System.Runtime.InteropServices;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Utility = Elteno.Dxp.Internal.Utilities.ExceptionHelper;
using NotNullAttribute = Elteno.Dxp.Internal.JetBrainsAnnotations.NotNullAttribute;

namespace Elteno.Dxp.Application.Interop
{
    /// <summary>
    /// This is an abstract base class for providing access to client-specific
    /// COM interfaces to an <see cref="AnalysisApplication"/>.
    /// </summary>
    /// <remarks>
    /// This class is meant to be subclassed by clients, and instances from it being returned
    /// from methods in subclasses of the <see cref="AnalysisApplication"/> class.
    /// </remarks>
    [ApiVersion("2.0")]
    [ApiExtendable]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8b9a5deb-deb8-11db-97f1-0011d8b1a5f4")]
    public abstract class AnalysisApplicationComView
    {
        /// <summary>
        /// The view is captured at construction, so later interactor calls run against the view
        /// that was current when this object was created, not the one current at call time.
        /// </summary>
        private readonly AnalysisApplication analysisApplication;
        private readonly AnalysisView initialAnalysisView;

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="analysisApplication">The AnalysisApplication that will be returned from a method in a subclass.</param>
        [ApiVersion("2.0")]
        protected AnalysisApplicationComView(AnalysisApplication analysisApplication)
        {
            // Fails fast on null, because every later call dereferences the application.
            Robustness.ValidateArgumentNotNull("analysisApplication", analysisApplication);
            this.analysisApplication = analysisApplication;
            // Requires a current document view when the constructor runs.
            this.initialAnalysisView = DocumentView.Current.AnalysisView;
        }

        /// <summary>
        /// Calls the ApplicationInteractor in the context of the AnalysisApplication.
        /// </summary>
        /// <typeparam name="T">The type of the returned value from the ApplicationInteractor.</typeparam>
        /// <param name="interactor">The ApplicationInteractor to call.</param>
        /// <returns>The value returned by the ApplicationInteractor.</returns>
        [ApiVersion("2.0")]
        protected T InteractOnApplicationThread<T>(ApplicationInteractor<T> interactor)
        {
            ApplicationThread applicationThread = analysisApplication.GetService<ApplicationThread>();
            T result = default(T);
            // Invoke runs the delegate on the application thread. The result is read only after it
            // returns, which relies on Invoke blocking until the delegate has finished.
            applicationThread.Invoke(delegate
            {
                // The captured view is made current only for the duration of the interactor, and
                // it is restored even if the interactor throws.
                using (AnalysisView.BeginUse(initialAnalysisView))
                {
                    result = interactor(analysisApplication);
                }
            });
            return result;
        }

        /// <summary>
        /// Calls the ApplicationInteractor in the context of the AnalysisApplication.
        /// </summary>
        /// <param name="interactor">The ApplicationInteractor to call.</param>
        [ApiVersion("2.0")]
        protected void InteractOnApplicationThread(ApplicationInteractor interactor)
        {
            ApplicationThread applicationThread = analysisApplication.GetService<ApplicationThread>();
            applicationThread.Invoke(delegate
            {
                using (AnalysisView.BeginUse(initialAnalysisView))
                {
                    interactor(analysisApplication);
                }
            });
        }

        /// <summary>
        /// Defines the types of delegates that can be invoked. Used as type argument in <see cref="AnalysisApplicationComView.InteractOnApplicationThread(ApplicationInteractor)"/>.
        /// </summary>
        /// <param name="analysisApplication">The AnalysisApplication to call methods/use properties of in the delegate.</param>
        [ApiVersion("2.0")]
        protected delegate void ApplicationInteractor(AnalysisApplication analysisApplication);

        /// <summary>
        /// Defines the types of delegates that can be invoked. Used as type argument in <see cref="AnalysisApplicationComView.InteractOnApplicationThread{T}(ApplicationInteractor{T})"/>.
        /// </summary>
        /// <typeparam name="T">The type which is returned from the ApplicationInteractor.</typeparam>
        /// <param name="analysisApplication">The AnalysisApplication to call methods/use properties of in the delegate.</param>
        /// <returns>The result of the computation performed by the delegate.</returns>
        [ApiVersion("2.0")]
        protected delegate T ApplicationInteractor<T>(AnalysisApplication analysisApplication);
    }
}
