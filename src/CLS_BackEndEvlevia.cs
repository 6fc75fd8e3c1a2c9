/*
 * Wraps one JSON-over-HTTP endpoint for card operations. Each operation method builds a request
 * body, POSTs it to the same Uri, and turns the JSON reply into a plain value or throws.
 * KeyTransaction has to run first: it stores the reply's AuthorizationCode in Token, and every
 * other method copies Token into the clientToken field of its body. Because all requests share one
 * Uri, the bodies are told apart by a flag field such as applyPay or cardMove. One HttpClient per
 * instance serves all calls. Every failure, whether transport, status, parsing or an error reply,
 * surfaces as an Exception whose message starts with a method-name prefix.
 */
using System;
using System.Collections;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace BackEndRennoLio {
    public class CLS_BackEndEvlevia {
        /// <summary>
        /// Created once with the instance and shared by all calls; requests are built per call, so
        /// no headers or base address are set on it.
        /// </summary>
        readonly HttpClient client = new();
        /// <summary>
        /// Null until KeyTransaction sets it, and sent as clientToken by the other methods, so
        /// calling them earlier sends null; a failed KeyTransaction sets it to an empty string
        /// before throwing.
        /// </summary>
        public string? Token { get; set; }
        /// <summary>
        /// Target of every POST and must be an absolute URI; a null value becomes an empty string,
        /// and constructing a Uri from that throws, which the catch blocks then wrap.
        /// </summary>
        public string? Uri { get; set; }
        /// <summary>
        /// Obtains the session token by posting keyTrans with the client key and storing the
        /// reply's AuthorizationCode in Token. Here keyTrans is a JSON boolean true, unlike the
        /// string "true" flags of the other methods. An empty reply body leaves Token as it was.
        /// </summary>
        public async Task KeyTransaction(string? clientKey) {
            try {
                // Static, process-wide setting, assigned again at the start of every method.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                Hashtable bodyData = new() {
                    { "keyTrans", true },
                    { "clientKey", clientKey }
                };
                using HttpRequestMessage httpRequestMessage = new() {
                    Method = HttpMethod.Post,
                    RequestUri = new(Uri ?? ""),
                    Content = new StringContent(JsonSerializer.Serialize(bodyData), Encoding.UTF8, "application/json")
                };
                using HttpResponseMessage response = await client.SendAsync(httpRequestMessage);
                // A non-success status throws here and reaches the catch below, so the body is
                // only read for 2xx replies.
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(result)) {
                    JsonNode? resultJsonNode = JsonNode.Parse(result);
                    // The code itself is the success signal: a missing or empty AuthorizationCode
                    // counts as failure, and the server's ErrorMessage becomes the exception text.
                    if (!string.IsNullOrEmpty((string?)resultJsonNode?["AuthorizationCode"])) {
                        Token = (string?)resultJsonNode?["AuthorizationCode"] ?? "";
                    } else {
                        // Cleared before throwing, so later calls send an empty token instead of
                        // the previous one.
                        Token = "";
                        throw new Exception((string?)resultJsonNode?["ErrorMessage"]);
                    }
                }
            } catch (Exception exception) {
                // Wraps every exception from the try, including the one thrown above; only the
                // message text is kept, behind the method-name prefix.
                throw new Exception($"BackEndRennoLio.CLS_BackEnd.keyTransaction(): {exception.Message}");
            }
        }
        /// <summary>
        /// Registers a user. Success is judged by a non-empty TicketMessage, yet the value returned
        /// is the numeric idUser rendered as text: idUser 42 gives "42". Returns null when the
        /// reply body is empty.
        /// </summary>
        public async Task<object?> InRegisterPlatform(string? clientKey, string? userCard, string? passCard, string? emailCard, string? customCamp, string? keyCompany) {
            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                PcInRegisterPlataform dataPost = new() {
                    inRegisterPlatform = "true",
                    clientKey = clientKey,
                    clientToken = Token,
                    userCard = userCard,
                    passCard = passCard,
                    emailCard = emailCard,
                    customCamp = customCamp,
                    keyCompany = keyCompany
                };
                using HttpRequestMessage httpRequestMessage = new() {
                    Method = HttpMethod.Post,
                    RequestUri = new(Uri ?? ""),
                    Content = new StringContent(JsonSerializer.Serialize(dataPost), Encoding.UTF8, "application/json")
                };
                using HttpResponseMessage response = await client.SendAsync(httpRequestMessage);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(result)) {
                    JsonNode? resultJsonNode = JsonNode.Parse(result);
                    if (!string.IsNullOrEmpty((string?)resultJsonNode?["TicketMessage"])) {
                        // The cast reads idUser as a JSON number; the null-forgiving operator only
                        // quiets the compiler, so a missing idUser fails at runtime and lands in
                        // the catch.
                        return $"{(int)resultJsonNode?["idUser"]!}";
                    } else throw new Exception((string?)resultJsonNode?["ErrorMessage"]);
                } else return null;
            } catch (Exception exception) {
                throw new Exception($"BackEndRennoLio.CLS_BackEnd.inRegisterPlatform(): {exception.Message}");
            }
        }
        /// <summary>
        /// Links a card to a user. Unlike InRegisterPlatform, it returns the TicketMessage text
        /// itself, or null for an empty reply body.
        /// </summary>
        public async Task<object?> InCardPlatform(string? clientKey, string? idUser, string? userCard, string? binCard, string? moyeCard, string? keyCompany) {
            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                PcInCardPlataform dataPost = new() {
                    inCardPlatform = "true",
                    clientKey = clientKey,
                    clientToken = Token,
                    idUser = idUser,
                    userCard = userCard,
                    binCard = binCard,
                    moyeCard = moyeCard,
                    keyCompany = keyCompany
                };
                using HttpRequestMessage httpRequestMessage = new() {
                    Method = HttpMethod.Post,
                    RequestUri = new(Uri ?? ""),
                    Content = new StringContent(JsonSerializer.Serialize(dataPost), Encoding.UTF8, "application/json")
                };
                using HttpResponseMessage response = await client.SendAsync(httpRequestMessage);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(result)) {
                    JsonNode? resultJsonNode = JsonNode.Parse(result);
                    if (!string.IsNullOrEmpty((string?)resultJsonNode?["TicketMessage"])) {
                        return (string?)resultJsonNode?["TicketMessage"] ?? "";
                    } else throw new Exception((string?)resultJsonNode?["ErrorMessage"]);
                } else return null;
            } catch (Exception exception) {
                throw new Exception($"BackEndRennoLio.CLS_BackEnd.inCardPlatform(): {exception.Message}");
            }
        }
        /// <summary>
        /// Fetches card movements between startDate and endDate, which are passed through as
        /// strings with no formatting here. The reply's TicketMessage is an object whose json
        /// member holds a serialized table as a string.
        /// </summary>
        public async Task<object?> CardMove(string? clientKey, string? binCard, string? startDate, string? endDate) {
            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                PcCardMove dataPost = new() {
                    cardMove = "true",
                    clientKey = clientKey,
                    clientToken = Token,
                    binCard = binCard,
                    startDate = startDate,
                    endDate = endDate
                };
                using HttpRequestMessage httpRequestMessage = new() {
                    Method = HttpMethod.Post,
                    RequestUri = new(Uri ?? ""),
                    Content = new StringContent(JsonSerializer.Serialize(dataPost), Encoding.UTF8, "application/json")
                };
                using HttpResponseMessage response = await client.SendAsync(httpRequestMessage);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(result)) {
                    JsonNode? resultJsonNode = JsonNode.Parse(result);
                    // Only presence is tested, not emptiness, because TicketMessage is an object
                    // here rather than a string.
                    if (resultJsonNode?["TicketMessage"] is not null) {
                        JsonNode? ticketMessageJsonNode = resultJsonNode?["TicketMessage"];
                        // An empty json string yields null. Otherwise Newtonsoft's built-in
                        // DataTable converter reads it: a json of [{"A":1},{"A":2}] gives a table
                        // with column A and two rows.
                        return (string?)ticketMessageJsonNode?["json"] == "" ? null : JsonConvert.DeserializeObject<DataTable>((string?)ticketMessageJsonNode?["json"]!);
                    } else throw new Exception((string?)resultJsonNode?["ErrorMessage"]);
                } else return null;
            } catch (Exception exception) {
                throw new Exception($"BackEndRennoLio.CLS_BackEnd.cardMove(): {exception.Message}");
            }
        }
        /// <summary>
        /// Charges an amount to a card, with Amount sent as the caller's string, unparsed. A
        /// non-empty Date in the reply marks success, and Auth_Code, read as an integer, is
        /// returned as text.
        /// </summary>
        public async Task<object?> ApplyPay(string? clientKey, string? binCard, string? Amount, string? Description) {
            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                PcApplyPay dataPost = new() {
                    applyPay = "true",
                    clientKey = clientKey,
                    clientToken = Token,
                    binCard = binCard,
                    Amount = Amount,
                    Description = Description
                };
                using HttpRequestMessage httpRequestMessage = new() {
                    Method = HttpMethod.Post,
                    RequestUri = new(Uri ?? ""),
                    Content = new StringContent(JsonSerializer.Serialize(dataPost), Encoding.UTF8, "application/json")
                };
                using HttpResponseMessage response = await client.SendAsync(httpRequestMessage);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(result)) {
                    JsonNode? resultJsonNode = JsonNode.Parse(result);
                    if (!string.IsNullOrEmpty((string?)resultJsonNode?["Date"])) {
                        return $"{(int)resultJsonNode?["Auth_Code"]!}";
                    } else throw new Exception((string?)resultJsonNode?["ErrorMessage"]);
                } else return null;
            } catch (Exception exception) {
                throw new Exception($"BackEndRennoLio.CLS_BackEnd.applyPay(): {exception.Message}");
            }
        }
        /// <summary>
        /// Request and reply handling match ApplyPay; only the reversePay flag and the error prefix
        /// differ.
        /// </summary>
        public async Task<object?> ReversePay(string? clientKey, string? binCard, string? Amount, string? Description) {
            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                PcReversePay dataPost = new() {
                    reversePay = "true",
                    clientKey = clientKey,
                    clientToken = Token,
                    binCard = binCard,
                    Amount = Amount,
                    Description = Description
                };
                using HttpRequestMessage httpRequestMessage = new() {
                    Method = HttpMethod.Post,
                    RequestUri = new(Uri ?? ""),
                    Content = new StringContent(JsonSerializer.Serialize(dataPost), Encoding.UTF8, "application/json")
                };
                using HttpResponseMessage response = await client.SendAsync(httpRequestMessage);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(result)) {
                    JsonNode? resultJsonNode = JsonNode.Parse(result);
                    if (!string.IsNullOrEmpty((string?)resultJsonNode?["Date"])) {
                        return $"{(int)resultJsonNode?["Auth_Code"]!}";
                    } else throw new Exception((string?)resultJsonNode?["ErrorMessage"]);
                } else return null;
            } catch (Exception exception) {
                throw new Exception($"BackEndRennoLio.CLS_BackEnd.reversePay(): {exception.Message}");
            }
        }
        /// <summary>
        /// Queries a card balance. A non-empty Date in the reply marks success, and an empty reply
        /// body returns null.
        /// </summary>
        public async Task<object?> InCardBalance(string? clientKey, string? binCard) {
            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                PcCardBalance dataPost = new() {
                    inCardBalance = "true",
                    clientKey = clientKey,
                    clientToken = Token,
                    binCard = binCard
                };
                using HttpRequestMessage httpRequestMessage = new() {
                    Method = HttpMethod.Post,
                    RequestUri = new(Uri ?? ""),
                    Content = new StringContent(JsonSerializer.Serialize(dataPost), Encoding.UTF8, "application/json")
                };
                using HttpResponseMessage response = await client.SendAsync(httpRequestMessage);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(result)) {
                    JsonNode? resultJsonNode = JsonNode.Parse(result);
                    if (!string.IsNullOrEmpty((string?)resultJsonNode?["Date"])) {
                        // Balance is read as a decimal and formatted with the current culture. So
                        // 12.5 becomes "12.5" under an invariant-style culture but "12,5" where
                        // the comma is the decimal separator.
                        return $"{(decimal)resultJsonNode?["Balance"]!}";
                    } else throw new Exception((string?)resultJsonNode?["ErrorMessage"]);
                } else return null;
            } catch (Exception exception) {
                throw new Exception($"BackEndRennoLio.CLS_BackEnd.inCardBalance(): {exception.Message}");
            }
        }
    }
}
