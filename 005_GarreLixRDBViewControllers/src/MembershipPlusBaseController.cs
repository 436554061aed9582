using System;
using System.Web;
using System.Web.Mvc;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.View.Controllers
{
    /// <summary>
    /// Base of every controller: builds the call context of a request and answers conditional GETs
    /// of stored files (ETag / Last-Modified).
    /// </summary>
    public abstract class MembershipPlusBaseController : Controller
    {
        /// <summary>
        /// A new call context for the current request: the browser's languages and a caller id of
        /// its own (the page sends the context back with its service calls).
        /// </summary>
        protected CallContext InitCallContext()
        {
            var cntx = new CallContext();
            cntx.CallerID = Guid.NewGuid().ToString();
            cntx.AcceptLanguages = Request.Headers["Accept-Language"];
            return cntx;
        }

        /// <summary>
        /// True when the copy the client holds is still current: its If-None-Match names eTag, or,
        /// without If-None-Match, its If-Modified-Since is not older than lastModified. statusCode
        /// and statusDescription are then 304 "Not Modified"; otherwise 200 "OK".
        /// </summary>
        protected bool CheckClientCache(DateTime? lastModified, string eTag, out int statusCode, out string statusDescription)
        {
            statusCode = 200;
            statusDescription = "OK";
            bool current = false;
            string noneMatch = Request.Headers["If-None-Match"];
            if (!string.IsNullOrEmpty(noneMatch) && eTag != null)
            {
                foreach (var tag in noneMatch.Split(','))
                {
                    var t = tag.Trim();
                    if (t.StartsWith("W/"))
                        t = t.Substring(2);
                    if (t == "*" || t.Trim('"') == eTag)
                    {
                        current = true;
                        break;
                    }
                }
            }
            else if (lastModified.HasValue)
            {
                string modifiedSince = Request.Headers["If-Modified-Since"];
                DateTime since;
                if (!string.IsNullOrEmpty(modifiedSince) && DateTime.TryParse(modifiedSince, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out since))
                {
                    // HTTP dates carry whole seconds only.
                    var modified = lastModified.Value.ToUniversalTime();
                    modified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond));
                    current = modified <= since;
                }
            }
            if (current)
            {
                statusCode = 304;
                statusDescription = "Not Modified";
            }
            return current;
        }

        /// <summary>
        /// Sends the validators (ETag, Last-Modified) and the cache policy with the response;
        /// mustRevalidate asks caches to check with the server before reusing the copy.
        /// </summary>
        protected void SetClientCacheHeader(DateTime? lastModified, string eTag, HttpCacheability cacheability, bool mustRevalidate)
        {
            Response.Cache.SetCacheability(cacheability);
            if (eTag != null)
                Response.Cache.SetETag("\"" + eTag + "\"");
            if (lastModified.HasValue)
            {
                var modified = lastModified.Value.ToUniversalTime();
                Response.Cache.SetLastModified(modified > DateTime.UtcNow ? DateTime.UtcNow : modified);
            }
            if (mustRevalidate)
                Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
        }
    }
}
