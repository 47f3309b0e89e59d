/*
 * A service provider that returns null for every requested type.
 */
using System;

namespace DALNOVAN.Integration.Servicebus.Extensions.Configuration
{
    public class MyServiceProvider : IServiceProvider
    {
        public object GetService(Type serviceType)
        {
            return null;
        }
    }
}
