/*
 * Declares two hooks for each of four service scopes (global, user, analysis and analysis view).
 * The Register method of each pair receives a registry to add services to, and the Use method
 * receives the same registry type to take services from.
 */
namespace Elteno.Dxp.Framework.Services
{
	internal interface IServiceFactory
	{
		void RegisterGlobalServices(GlobalServiceRegistry serviceRegistry);
		void RegisterUserServices(UserServiceRegistry serviceRegistry);
		void RegisterAnalysisServices(AnalysisServiceRegistry serviceRegistry);
		void RegisterAnalysisViewServices(AnalysisViewServiceRegistry serviceRegistry);
		void UseGlobalServices(GlobalServiceRegistry serviceProvider);
		void UseUserServices(UserServiceRegistry serviceProvider);
		void UseAnalysisServices(AnalysisServiceRegistry serviceProvider);
		void UseAnalysisViewServices(AnalysisViewServiceRegistry serviceProvider);
	}
}
