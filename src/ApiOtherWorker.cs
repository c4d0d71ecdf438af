/*
 * Fetches news, reviews and contacts from an external site's HTTP endpoints and submits reviews to
 * it, turning the site's JSON into the app's News, Review and Contact objects. Each fetch builds a
 * fresh RestSharp client with the shared timeout and strips quote characters from both ends of the
 * body. It then deserializes into a nested Client type whose ignored computed properties clean the
 * raw values, and maps the result. Request and parse failures are reported through
 * ApiDeliveryWorker.SendError and rethrown as a generic exception, while an empty body or empty
 * list gives null. Review submission sends the same request twice, the second time with the
 * session cookie and an id scraped from the first page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using RestSharp;

namespace DeliveryMobile
{
    public static class ApiOtherWorker
    {
        /// <summary>
        /// Tag passed as the first item of every error report sent from this class.
        /// </summary>
        private const string className = nameof(ApiOtherWorker);

        /// <summary>
        /// Returns at most the first 20 news items in server order, or null when the body or the
        /// list is empty; throws a generic exception after reporting a request or parsing failure.
        /// </summary>
        public static async Task<List<News>> GetNewsListAsync()
        {
            var client = new RestClient(AppConfig.External.OtherAccountApiUrl)
            {
                Timeout = AppConstant.Other.RequestTimeout
            };
            var request = new RestRequest(AppConfig.External.OtherAccountNewsPartUrl);

            string result = string.Empty;
            try
            {
                var response = await client.ExecuteTaskAsync(request);
                result = response.Content.Trim('"');
            }
            catch (Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка при получении списка новостей",
                    new string[]
                    {
                        className,
                        "GetNewsList",
                        client.BaseUrl + request.Resource,
                        "ex: " + ex.Message
                    });
                // The caught exception is only reported; callers get a fixed message with no inner
                // exception attached.
                throw new Exception("Произошла ошибка на сервере");
            }

            // The second check catches bodies made only of whitespace, which IsNullOrEmpty lets
            // through.
            if (string.IsNullOrEmpty(result) || string.IsNullOrEmpty(result.Trim()))
            {
                return null;
            }

            List<ClientNews> list = null;
            try
            {
                list = JsonConvert.DeserializeObject<List<ClientNews>>(result);
            }
            catch (Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка при десереализации списка новостей",
                    new string[]
                    {
                        className,
                        "GetNewsList",
                        "result: " + result,
                        "ex: " + ex.Message
                    });
                throw new Exception("Произошла ошибка на сервере");
            }

            // A body of JSON null deserializes to a null list and is treated the same as an empty
            // one.
            if (list == null || list.Count == 0)
            {
                return null;
            }

            // Site-relative paths are prefixed with the base API URL. A news item without a
            // picture gets a null ImageUrl, and ImageId is parsed from the picture file name.
            return list
                .Take(20)
                .Select(n => new News
                {
                    Name = HttpUtility.HtmlDecode(n.Name),
                    Date = n.Date,
                    Description = n.Description,
                    FullUrl = AppConfig.External.OtherAccountApiUrl + n.FullUrl,
                    ImageUrl = n.Picture != null ? AppConfig.External.OtherAccountApiUrl + n.Picture.Url : null,
                    ImageId = n.ImageId,
                })
                .ToList();
        }

        /// <summary>
        /// Pulls the value attribute of the input element carrying id="sessid" out of an HTML page,
        /// and returns null at any step that fails. It finds the id marker, walks back to the
        /// nearest "&lt;input", cuts at the next "/&gt;", and takes the text between value=" and
        /// the following quote. Example: &lt;input type="hidden" id="sessid" value="abc123" /&gt;
        /// yields "abc123".
        /// </summary>
        private static string ParseSessId(string result)
        {
            if (string.IsNullOrEmpty(result) || string.IsNullOrEmpty(result.Trim()))
            {
                return null;
            }

            var str = result;

            var pos = str.IndexOf("id=\"sessid\"");
            // A marker at index 0 is treated as absent, since an input tag has to come before it.
            if (pos < 1)
            {
                return null;
            }

            var start = pos;
            // Scans back one character at a time for a case-insensitive "<input"; the loop stops
            // at index 0 without checking that position.
            while (start > 0)
            {
                if (str.Substring(start, 6).ToLower() == "<input".ToLower())
                {
                    break;
                }
                start--;
            }
            // This rejects a tag that begins exactly at index 0 as well as a tag that was never
            // found.
            if (start == 0)
            {
                return null;
            }

            str = str.Substring(start).Trim();

            // Requires a "/>" with at least one more character after it in the remaining text.
            var stop = str.IndexOf("/>");
            if (stop < 0 || stop + 2 >= str.Length)
            {
                return null;
            }

            // Only the tag's own attributes are kept, so a value attribute of a later element
            // cannot be picked up.
            str = str.Substring(0, stop).Trim();

            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            pos = str.IndexOf("value=\"");
            if (pos < 0)
            {
                return null;
            }

            // The value runs from after the opening quote to the next quote character; an empty
            // value returns null.
            str = str.Substring(pos + "value=\"".Length).Trim();

            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            pos = str.IndexOf("\"");
            if (pos < 0)
            {
                return null;
            }

            str = str.Substring(0, pos).Trim();

            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            return str;
        }

        /// <summary>
        /// Posts a review and returns true only when the second response contains the success
        /// phrase. Every caught failure ends as false rather than an exception.
        /// </summary>
        public static async Task<bool> SendReviewAsync(string name, string phone, int rate, string text)
        {
            try
            {
                var client = new RestClient(AppConfig.External.OtherAccountApiUrl)
                {
                    Timeout = AppConstant.Other.RequestTimeout
                };
                var request = new RestRequest(AppConfig.External.OtherAccountSendReviewPartUrl);
                request.Method = Method.POST;
                request.AddHeader("Cache-Control", "no-cache");
                request.AddHeader("Accept", "*/*");
                // Review fields go out as query-string parameters named after the site's form
                // properties. The rate is sent as its decimal string and the date as today's local
                // date in dd.MM.yyyy.
                request.AddParameter("PROPERTY[NAME][]", name, ParameterType.QueryString);
                request.AddParameter("PROPERTY[PREVIEW_TEXT][]", text, ParameterType.QueryString);
                request.AddParameter("PROPERTY[43][]", rate.ToString(), ParameterType.QueryString);
                request.AddParameter("PROPERTY[46][]", phone, ParameterType.QueryString);
                request.AddParameter("PROPERTY[47][]", "email", ParameterType.QueryString);
                request.AddParameter("PROPERTY[DATE_ACTIVE_FROM][]", DateTime.Now.ToString("dd.MM.yyyy"), ParameterType.QueryString);
                request.AddParameter("iblock_submit", "Отправить", ParameterType.QueryString);

                string result1 = string.Empty;
                try
                {
                    var response = await client.ExecuteTaskAsync(request);
                    result1 = response.Content.Trim('"');
                    // Only the PHPSESSID cookie, matched case-insensitively, is copied onto the
                    // same request object, so the second send carries the session cookie returned
                    // by the first.
                    foreach (var cookie in response.Cookies)
                    {
                        if (!string.IsNullOrEmpty(cookie.Name))
                        {
                            if (cookie.Name.ToLower() == "PHPSESSID".ToLower())
                            {
                                request.AddCookie(cookie.Name, cookie.Value);
                            }
                        }
                    }

                    // The first response body is used only to scrape the session id. A null result
                    // here still produces a body of "sessid=" below.
                    result1 = ParseSessId(result1);
                }
                catch (Exception ex)
                {
                    ApiDeliveryWorker.SendError("Ошибка при отправке отзыва",
                        new string[]
                        {
                            className,
                            nameof(SendReviewAsync),
                            client.BaseUrl + request.Resource,
                            "ex: " + ex.Message
                        });
                    return false;
                }

                // The request object is reused, so the second send repeats every query parameter
                // and adds the cookie and a form body. RestSharp uses the first argument of a
                // RequestBody parameter as the body's content type.
                request.AddParameter("application/x-www-form-urlencoded", string.Format("sessid={0}", result1), ParameterType.RequestBody);
                string result2 = string.Empty;
                try
                {
                    var response = await client.ExecuteTaskAsync(request);
                    result2 = response.Content.Trim('"');
                }
                catch (Exception ex)
                {
                    ApiDeliveryWorker.SendError("Ошибка при отправке отзыва",
                        new string[]
                        {
                            className,
                            nameof(SendReviewAsync),
                            client.BaseUrl + request.Resource,
                            "ex: " + ex.Message
                        });
                    return false;
                }

                // Success is decided only by the phrase appearing in the page text, not by the
                // HTTP status.
                if (string.IsNullOrEmpty(result2) || result2.IndexOf("Элемент успешно добавлен") < 0)
                {
                    return false;
                }
            }
            catch
            {
                // Errors outside the two inner try blocks become false without any report.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns all reviews sorted newest first by parsed date, or null when the body or the
        /// list is empty. Request and parse failures are reported and rethrown the same way as in
        /// the news fetch.
        /// </summary>
        public static async Task<List<Review>> GetReviewListAsync()
        {
            var client = new RestClient(AppConfig.External.OtherAccountApiUrl)
            {
                Timeout = AppConstant.Other.RequestTimeout
            };
            var request = new RestRequest(AppConfig.External.OtherAccountReviewPartUrl);

            string result = string.Empty;
            try
            {
                var response = await client.ExecuteTaskAsync(request);
                result = response.Content.Trim('"');
            }
            catch (Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка при получении списка отзывов",
                    new string[]
                    {
                        className,
                        nameof(GetReviewListAsync),
                        client.BaseUrl + request.Resource,
                        "ex: " + ex.Message
                    });
                throw new Exception("Произошла ошибка на сервере");
            }

            if (string.IsNullOrEmpty(result) || string.IsNullOrEmpty(result.Trim()))
            {
                return null;
            }

            List<ClientReview> list = null;
            try
            {
                list = JsonConvert.DeserializeObject<List<ClientReview>>(result);
            }
            catch (Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка при десереализации списка отзывов",
                    new string[]
                    {
                        className,
                        nameof(GetReviewListAsync),
                        "result: " + result,
                        "ex: " + ex.Message
                    });
                throw new Exception("Произошла ошибка на сервере");
            }

            if (list == null || list.Count == 0)
            {
                return null;
            }

            // Reviews whose date fails to parse get DateTime.MinValue, so they end up last in the
            // descending order.
            return list
                .Select(n => new Review
                {
                    Name = HttpUtility.HtmlDecode(n.Name),
                    Date = n.Date,
                    Rate = n.Rate,
                    Text = n.Text,
                })
                .OrderByDescending(x => x.Date)
                .ToList();
        }

        /// <summary>
        /// Returns the contacts whose address text resolves to the given city, or null when the
        /// body or the list is empty. If no contact matches, it returns an empty list instead of
        /// null.
        /// </summary>
        public static async Task<List<Contact>> GetContactListAsync(Guid cityId)
        {
            var client = new RestClient(AppConfig.External.OtherAccountApiUrl)
            {
                Timeout = AppConstant.Other.RequestTimeout
            };
            var request = new RestRequest(AppConfig.External.OtherAccountContactPartUrl);

            string result = string.Empty;
            try
            {
                var response = await client.ExecuteTaskAsync(request);
                result = response.Content.Trim('"');
            }
            catch (Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка при получении списка контактов",
                    new string[]
                    {
                        className,
                        nameof(GetContactListAsync),
                        client.BaseUrl + request.Resource,
                        "ex: " + ex.Message
                    });
                throw new Exception("Произошла ошибка на сервере");
            }

            if (string.IsNullOrEmpty(result) || string.IsNullOrEmpty(result.Trim()))
            {
                return null;
            }

            List<ClientContact> list = null;
            try
            {
                list = JsonConvert.DeserializeObject<List<ClientContact>>(result);
            }
            catch (Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка при десереализации списка контактов",
                    new string[]
                    {
                        className,
                        nameof(GetContactListAsync),
                        "result: " + result,
                        "ex: " + ex.Message
                    });
                throw new Exception("Произошла ошибка на сервере");
            }

            if (list == null || list.Count == 0)
            {
                return null;
            }

            // CityId is computed again and looks up the city list on every read, so a matching
            // contact triggers that lookup three times. The null check makes sure the Value read
            // does not throw.
            return list
                .Where(n => n.CityId != null && n.CityId == cityId)
                .Select(n => new Contact
                {
                    Name = n.Name,
                    Phone = n.Phone,
                    Description = n.Description,
                    MapSearch = n.MapSearch,
                    CityId = n.CityId.Value,
                })
                .ToList();
        }

        /// <summary>
        /// JSON shape of one news item; its ignored properties derive the image id and a shortened
        /// description.
        /// </summary>
        public class ClientNews
        {
            [JsonProperty("DETAIL_PAGE_URL")]
            public string FullUrl { get; set; }
            [JsonProperty("NAME")]
            public string Name { get; set; }
            [JsonProperty("DISPLAY_ACTIVE_FROM")]
            public string Date { get; set; }

            [JsonProperty("PREVIEW_TEXT")]
            public string PreviewText { get; set; }
            [JsonProperty("PREVIEW_PICTURE")]
            public ClientPictureSrc Picture { get; set; }

            /// <summary>
            /// Parses the picture file name as a Guid. The text between the last slash and the last
            /// dot must be 32 characters long, the length of a Guid in N format. Example:
            /// "/img/photo.jpg" gives null because "photo" is 5 characters.
            /// </summary>
            [JsonIgnore()]
            public Guid? ImageId
            {
                get
                {
                    if (Picture == null)
                    {
                        return null;
                    }
                    if (string.IsNullOrEmpty(Picture.Url))
                    {
                        return null;
                    }
                    var url = Picture.Url;
                    int posStart = url.LastIndexOf("/");
                    int posStop = url.LastIndexOf(".");
                    // A missing dot, or a dot at or before the last slash, means there is no
                    // extension to cut off, so null is returned.
                    if (posStart == url.Length || posStop <= posStart)
                    {
                        return null;
                    }
                    url = url.Substring(posStart + 1, posStop - posStart - 1);
                    if (url.Length != Guid.Empty.ToString("N").Length)
                    {
                        return null;
                    }
                    // The Guid constructor still rejects 32 characters that are not hex, and that
                    // case also yields null.
                    try
                    {
                        return new Guid(url);
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            /// <summary>
            /// HTML-decoded preview text, cut to 255 characters plus "..." when longer, so at most
            /// 258 characters. Any exception gives an empty string.
            /// </summary>
            [JsonIgnore()]
            public string Description
            {
                get
                {
                    try
                    {
                        var str = HttpUtility.HtmlDecode(PreviewText);
                        return str.Length > 255 ? str.Remove(255) + "..." : str;
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Nested PREVIEW_PICTURE object; only its SRC path is read, and it is joined to the API
        /// base URL.
        /// </summary>
        public class ClientPictureSrc
        {
            [JsonProperty("SRC")]
            public string Url { get; set; }
        }

        /// <summary>
        /// JSON shape of one review; the rating sits under PROPERTIES.prop_mark.VALUE as a string.
        /// </summary>
        public class ClientReview
        {
            [JsonProperty("NAME")]
            public string Name { get; set; }
            [JsonProperty("DATE_ACTIVE_FROM")]
            public string DateActiveForm { get; set; }
            [JsonProperty("PREVIEW_TEXT")]
            public string PreviewText { get; set; }
            [JsonProperty("PROPERTIES")]
            public ClientReviewProperties Properties { get; set; }

            /// <summary>
            /// Returns 0 when any level of the mark path is missing or the value is not an integer,
            /// so unrated and malformed reviews look the same.
            /// </summary>
            [JsonIgnore()]
            public int Rate
            {
                get
                {
                    int rate;

                    if (Properties != null && Properties.PropMark != null && !string.IsNullOrEmpty(Properties.PropMark.Value))
                    {
                        try
                        {
                            rate = int.Parse(Properties.PropMark.Value);
                        }
                        catch
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                    return rate;
                }
            }

            /// <summary>
            /// Parses DATE_ACTIVE_FROM strictly as dd.MM.yyyy with the invariant culture. A value
            /// with a time part or other separators fails and gives DateTime.MinValue.
            /// </summary>
            [JsonIgnore()]
            public DateTime Date
            {
                get
                {
                    try
                    {
                        return DateTime.ParseExact(DateActiveForm, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return DateTime.MinValue;
                    }
                }
            }
            /// <summary>
            /// Same decoding as the news description, but with a 500-character limit before the
            /// ellipsis.
            /// </summary>
            [JsonIgnore()]
            public string Text
            {
                get
                {
                    try
                    {
                        var str = HttpUtility.HtmlDecode(PreviewText);
                        return str.Length > 500 ? str.Remove(500) + "..." : str;
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }

            public class ClientReviewProperties
            {
                [JsonProperty("prop_mark")]
                public ClientReviewPropMark PropMark { get; set; }
            }

            public class ClientReviewPropMark
            {
                [JsonProperty("VALUE")]
                public string Value { get; set; }
            }
        }

        /// <summary>
        /// JSON shape of one contact. NAME, DETAIL_TEXT and PREVIEW_TEXT are decoded and passed
        /// through StrClear, and PREVIEW_TEXT also supplies the map search text and the city.
        /// </summary>
        public class ClientContact
        {
            [JsonProperty("NAME")]
            public string NameOr { get; set; }
            [JsonProperty("DETAIL_TEXT")]
            public string DetailText { get; set; }
            [JsonProperty("PREVIEW_TEXT")]
            public string PreviewText { get; set; }
            [JsonProperty("PROPERTIES")]
            public ClientContactProperties Properties { get; set; }

            [JsonIgnore()]
            public string Name => StrClear(HttpUtility.HtmlDecode(NameOr));
            [JsonIgnore()]
            public string Description
            {
                get
                {
                    try
                    {
                        // Cleaning happens before truncation, so the 255-character limit counts
                        // the cleaned text.
                        var str = StrClear(HttpUtility.HtmlDecode(DetailText));
                        return str.Length > 255 ? str.Remove(255) + "..." : str;
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }
            [JsonIgnore()]
            public string MapSearch => StrClear(HttpUtility.HtmlDecode(PreviewText));

            /// <summary>
            /// Takes the text before the first comma, drops everything up to and including the
            /// first dot, trims it, and matches it case-insensitively against the names from
            /// DatabaseHelper.GetCityList(null). Example: "c. Springfield, Main st. 1" gives
            /// "Springfield".
            /// </summary>
            [JsonIgnore()]
            public Guid? CityId
            {
                get
                {
                    if (PreviewText == null)
                    {
                        return null;
                    }
                    int pos = PreviewText.IndexOf(",");
                    if (pos < 0)
                    {
                        return null;
                    }
                    var strS = PreviewText.Substring(0, pos);
                    pos = strS.IndexOf(".");
                    // Returns null when no dot comes before the comma, or when the dot is the last
                    // character of that part.
                    if (pos < 0 || pos + 1 >= strS.Length)
                    {
                        return null;
                    }
                    strS = strS.Substring(pos + 1).Trim();
                    var list = DatabaseHelper.GetCityList(null);
                    pos = list.FindIndex(c => c.Name.ToLower() == strS.ToLower());
                    if (pos < 0)
                    {
                        return null;
                    }
                    return list[pos].Id;
                }
            }

            /// <summary>
            /// Normalizes whitespace and a few entities, and returns an empty string for null or
            /// empty input. Each while loop repeats its replace until the pattern is gone, so "a
            /// b" becomes "a  b" and then "a b".
            /// </summary>
            public static string StrClear(string value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.Trim();
                    while (value.IndexOf("  ") >= 0)
                    {
                        value = value.Replace("  ", " ");
                    }
                    // Collapses blank lines, then line breaks separated only by a space, then
                    // strips a leading space after each line break.
                    while (value.IndexOf("\r\n\r\n") >= 0)
                    {
                        value = value.Replace("\r\n\r\n", "\r\n");
                    }
                    while (value.IndexOf("\r\n \r\n") >= 0)
                    {
                        value = value.Replace("\r\n \r\n", "\r\n");
                    }
                    while (value.IndexOf("\r\n ") >= 0)
                    {
                        value = value.Replace("\r\n ", "\r\n");
                    }
                    value = value.Replace("\t", string.Empty);
                    // The callers in this class decode HTML first, so these replacements only
                    // affect entities that were encoded twice in the source text.
                    value = value.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                    return value;
                }
                return string.Empty;
            }

            /// <summary>
            /// Phone text with every space, CRLF pair and tab removed, for example " +1 555\r\n
            /// 0100 " becomes "+15550100". Returns an empty string when any level of
            /// PROPERTIES.prop_phone.VALUE.TEXT is missing.
            /// </summary>
            [JsonIgnore()]
            public string Phone
            {
                get
                {
                    if (Properties != null && Properties.PropPhone != null && Properties.PropPhone.Value != null && !string.IsNullOrEmpty(Properties.PropPhone.Value.Text))
                    {
                        var str = Properties.PropPhone.Value.Text.Trim();
                        while (str.IndexOf(" ") >= 0)
                        {
                            str = str.Replace(" ", string.Empty);
                        }
                        while (str.IndexOf("\r\n") >= 0)
                        {
                            str = str.Replace("\r\n", string.Empty);
                        }
                        while (str.IndexOf("\t") >= 0)
                        {
                            str = str.Replace("\t", string.Empty);
                        }
                        return str;
                    }
                    return string.Empty;
                }
            }

            public class ClientContactProperties
            {
                [JsonProperty("prop_phone")]
                public ClientReviewPropPhone PropPhone { get; set; }
            }

            public class ClientReviewPropPhone
            {
                [JsonProperty("VALUE")]
                public ClientReviewPropPhoneValue Value { get; set; }
            }

            public class ClientReviewPropPhoneValue
            {
                [JsonProperty("TEXT")]
                public string Text { get; set; }
            }
        }
    }
}
