/*
 * Generic ASP.NET Core controller base. It resolves ConfigService<T> for its config type from
 * dependency injection and gives subclasses request details: client IP, path, HTTP method and
 * caller name. Each request helper returns null when there is no current HttpContext.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.CompilerServices;
using ObroLor.Core.Config;
using ObroLor.Core.Services;

namespace ObroLor.Core.Controller
{
    public class CommonController<T> : ControllerBase where T : WebCommonConfig
    {
        // 宣告一個 Service 頻道入口
        public readonly IServiceProvider _serviceProvider;
        public readonly IHttpContextAccessor _httpContextAccessor;
        public readonly ConfigService<T> _configService;   //後端專用config

        /// <summary>
        /// Static in a generic class, so each closed type such as CommonController&lt;MyConfig&gt;
        /// has one Guid, created once per process and not per request.
        /// </summary>
        protected static Guid guid { get; private set; } = Guid.NewGuid();

        public CommonController(IServiceProvider serviceProvider, IHttpContextAccessor httpContextAccessor) : base()
        {
            _serviceProvider = serviceProvider;
            _httpContextAccessor = httpContextAccessor;
            // GetRequiredService throws when ConfigService<T> is not registered, which makes
            // controller construction fail.
            _configService = _serviceProvider.GetRequiredService<ConfigService<T>>();
        }


        // 其他共用方法
        protected virtual string? GetClientIP()
        {
            return _httpContextAccessor?.HttpContext?.Connection?.RemoteIpAddress?.ToString();
        }

        protected virtual string? GetRequestUrl()
        {
            // Returns the path only, without host or query string.
            return _httpContextAccessor?.HttpContext?.Request?.Path;
        }

        protected virtual string? GetRequestMethod()
        {
            return _httpContextAccessor?.HttpContext?.Request?.Method;
        }

        protected virtual string? GetMethodName([CallerMemberName] string callerMemberName = "")
        {
            // The compiler fills in the caller's name, so a call from an action named Login
            // returns "Login()".
            return callerMemberName + "()";
        }
    }
}
