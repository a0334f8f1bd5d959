namespace Elteno.Dxp.Framework.Services
{
	/// <summary>
	/// Classes implementing this interface act as service containers. They allow services to be used 
	/// in a type safe manner by retrieving services from a specific property¨[1. Or other place] instead of 
	/// always going through an instance of a <see cref="IServiceProvider"/>.
	/// <para/>
	/// This interface does not cover service registration since that requires an additional parameter containing
	/// information about the service to be registered.
	///  <para/>
	/// As an example take the following scenario: A type needs access to 2 services (as defined by and <see cref="IServiceProvider"/>).
	/// By doing this:
	/// <code>
	/// 	var serviceProvider = ...;
	/// 	var log = serviceProvider.Use&lt;ILogService&gt;();
	/// 	var util = serviceProvider.Use&lt;IUtilityService&gt;();
	/// </code>
	/// uses the service provider to explicitly retrieve every service the object needs. The service provider's task
	/// is then to find the right service or throw an exception if the service can't be found.
	/// Services retrieved doing this comes with the trade-off of not being able to track which services are actually used
	/// by the type being implemented. This approach also doesn't scale in the sense that each time a new service is needed
	/// the implementation gets minimally effected [2. Simply caching the services so they can be used doesn't work either 
	/// since the service provider knows nothing about how/when/if the type will use a service. As an example imagine that 
	/// a service is retrieved in the constructor but it turns out it's never used in which case the resources consumed is wasted - or worse -
	/// the service provider does not even contain the service required which makes the type unusable.]. Another downside of this is that
	/// since this has to be done everywhere where the type is used any type using another type with service requirements 
	/// also need to be aware of those services [3. This is OK if the service is only used to forward it directly to the type requiring
	/// it but rather troublesome if many used types has service dependencies].
	///  <para/>
	/// By instead taking advantage of this type to forward only the services needed to another object those problems are alleviated:
	/// <code>
	/// 	var serviceProvider = ...;
	/// 	var util = new MyUtil(new MyUtilServices(serviceProvider));
	///		package class MyUtilServices : IReadOnlyServices&lt;ILogService, IUtilityService&gt;
    ///            {
    ///                public MyUtilServices(IServiceProvider serviceProvider)
    ///                    : base(serviceProvider)
    ///                {
    ///                }
    ///             }
    ///		
    ///		class MyUtil
    ///		{
    ///			MyUtil(IReadOnlyServices&lt;ILogService, IUtilityService&gt; services)
    ///			{
    ///				var log = services.Service1;
    ///				var util = services.Service2;
    ///			}
    ///		}
	/// </code>
	/// In this scenario <c>MyUtil</c> is using 2 services. The use of these services are confined to the constructor of
	/// that type which makes it clear we're done using the services after the call is completed so that we don't need
	/// to worry spotting more service usages farther down in the code¨[4. if using the actual services], for example:
	/// <code>
	///		class MyUtil
	///		{
	///			ILogService log;
	///			IUtilityService util;
	///			MyUtil(IReadOnlyServices&lt;ILogService, IUtilityService&gt; services)
	///			{
	///				log = services.Service1; //Actual service
	///				util = services.Service2; //Actual service
	///			}
	///		}
	///		... lots and lots of code later ...
	///		
	///		class ToRefactorIntoSingle
	///		{
    ///			MyUtil util = new MyUtil(services); //#IMPORTANT# Services retrieved here
	///			
	///			private void SomeMethod()
	///			{
	///				DoSomething(util.someMethodFromUtil);
	///			}
	///			
	///			private void SomeOtherMethod()
	///			{
	///				DoSomethingElse(util.someOtherMethodFromUtil);
	///			}
	///		}
	///		
	///		//#IMPORTANT# Normal way wouldn't retrieve services here because no reason to do so at this point in time
	///		class ToRefactorIntoMultiple
	///		{
	///			private void SomeMethod()
	///			{
	///				MyUtil util = new MyUtil(services);
	///				DoSomething(util.someMethodFromUtil);
	///			}
	///			
	///			private void SomeOtherMethod()
	///			{
	///				MyUtil util = new MyUtil(services);
	///				DoSomethingElse(util.someOtherMethodFromUtil);
	///			}
	///		}
	///		
	///		private IReadOnlyServices&lt;ILogService, IUtilityService&gt; services;
	///		
	///		package class MyUtilServices : IReadOnlyServices&lt;ILogService, IUtilityService&gt;
    ///            {
    ///                public MyUtilServices(IServiceProvider serviceProvider)
    ///                    : base(serviceProvider)
    ///                {
    ///                }
    ///             }
	/// </code>
    ///
    /// ¨1. Or other place
    ///  To illustrate this try to imagine a type that uses a database - one's likely to create some kind of connection.
    ///  Since that connection needs to be released when done a typical way of doing it is implementing <see cref="IDisposable"/>
    ///  or by using a free-standing method. Both these approaches effect the "skeleton" behind that type requiring changes to  
    ///  <list type="bullet">
    ///  <item>
    ///  	<description>
    ///  		Each place using the developed type
    ///  	</description>
    ///  </item>
    ///  <item>
    ///  	<description>
    ///  		Any other type also using that type
    ///  	</description>
    ///  </item>
    ///  <item>
    ///  	<description>
    ///  		When calling any external code using it!
    ///  	</description>
    ///  </item>
    ///  </list>
    ///  In contrast to how this type (and its related classes in Elteno) solves the same problem:
    ///  <list type="bullet">
    ///  <item>
    ///  	<description>
    ///  		The consumer doesn't see any services unless needed
    ///  	</description>
    ///  </item>
    ///  <item>
    ///  	<description>
    ///  		Other types simply creates/uses a service wrapper instead of the service directly - no other changes necessary
    ///  	</description>
    ///  </item>
    ///  <item>
    ///  	<description>
    ///  		External code call doesn't see those services either and can simply be called getting/releasing services automatically
    ///  	</description>
    ///  </item>
    ///  </list>
    ///    
    ///  As a bonus this approach allows for each wrapper class/method/function to explicitly state which services can be consumed there
    ///  in a way that is easy to read and maintain.
	/// </summary>
	internal interface IReadOnlyServices
	{
		/// <summary>
		/// Gets a service from a service provider in a strongly typed manner.
		/// </summary>
		/// <typeparam name="TService">the type of service</typeparam>
		/// <returns>An instance of that service</returns>
		TService Use<TService>();
	}
}
