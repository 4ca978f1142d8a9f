/*
 * Registers the supplied logger factory and an ILogger registration with Autofac, so each resolved
 * logger gets a name. BuildNamedLogger takes the name from an explicit string parameter, which
 * ResolveLogger supplies. Otherwise it takes the name from the resolve request at index 1 of the
 * operation's in-progress requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autofac;
using Autofac.Core;
using Autofac.Core.Resolving.Pipeline;

namespace Eltador.RendererHost
{
   public class NamedLoggerFactoryModule : Module
   {
      private readonly ILoggerFactory _loggerFactory;

      public NamedLoggerFactoryModule(ILoggerFactory loggerFactory)
      {
         _loggerFactory = loggerFactory;
      }

      protected override void Load(ContainerBuilder builder)
      {
         builder.RegisterInstance(_loggerFactory);
         // ILogger is registered through a delegate, so every resolution runs BuildNamedLogger
         // with the parameters passed to Resolve.
         builder.Register(BuildNamedLogger);
      }

      static ILogger BuildNamedLogger(IComponentContext context, IEnumerable<Parameter> parameters)
      {
         var factory = context.Resolve<ILoggerFactory>();

         // SingleOrDefault throws if two string TypedParameters are passed; none means the name
         // must come from the request chain.
         var namedParameter = parameters.OfType<TypedParameter>()
            .SingleOrDefault(p => p.Type == typeof(string));

         if (namedParameter != null)
            return factory.CreateLogger((string)((ConstantParameter)namedParameter).Value);

         var resolveOperation = ((ResolveRequestContext)context).Operation;

         try
         {
            // A typed service yields its short type name and any other service its description.
            // With only one request in progress, ElementAt throws ArgumentOutOfRangeException,
            // which is turned into the hint below.
            var name = resolveOperation.InProgressRequests.ElementAt(1).Service switch
            {
               TypedService ts => ts.ServiceType.Name,
               Service service => service.Description,
            };

            return factory.CreateLogger(name);
         }
         catch (ArgumentOutOfRangeException)
         {
            throw new InvalidOperationException("To directly resolve a logger, use the 'ResolveLogger' extension method.");
         }
      }
   }

   public static class AutofacExtensions
   {
      public static ILogger ResolveLogger(this ILifetimeScope scope, string name)
      {
         return scope.Resolve<ILogger>(new TypedParameter(typeof(string), name));
      }
   }
}
