/*
 * Checks each public call of CLS_BackEndEvlevia against a FakeBackEnd that answers every request
 * with one fixed body and status. A test builds the server, makes the call through Call, then
 * asserts the returned value, the client's Token and, through AssertPosted, the exact JSON body
 * the client posted. The Fact tests cover each call's success answer, and the Theory runs every
 * call against a refusal, an empty body and a status 500. Each server is disposed by using, so its
 * listener closes when its test or block ends.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Xunit;

namespace BackEndRennoLio.Tests {
    public class ClientTests {
        /// <summary>
        /// Token is preset to "tok" so the tests can see it posted as clientToken and check whether
        /// a call changes it.
        /// </summary>
        static CLS_BackEndEvlevia ClientOf(FakeBackEnd server) => new() { Uri = server.Uri, Token = "tok" };

        /// <summary>Makes the call that the method name gives, with the arguments that the tests post.</summary>
        static async Task<object?> Call(CLS_BackEndEvlevia client, string method) {
            // The method strings match the flag keys that the client posts, so one InlineData
            // value names both the call and the key; any name not listed falls through to
            // InCardBalance.
            switch (method) {
                // KeyTransaction's result is not asserted; its effect is read from client.Token
                // instead.
                case "keyTransaction": await client.KeyTransaction("key"); return null;
                case "inRegisterPlatform": return await client.InRegisterPlatform("key", "ana", "pass", "ana@mail.test", "custom", "company");
                case "inCardPlatform": return await client.InCardPlatform("key", "42", "ana", "4111", "moye", "company");
                case "cardMove": return await client.CardMove("key", "4111", "2026-12-01", "2026-12-31");
                case "applyPay": return await client.ApplyPay("key", "4111", "10.50", "coffee");
                case "reversePay": return await client.ReversePay("key", "4111", "2.50", "refund");
                default: return await client.InCardBalance("key", "4111");
            }
        }

        [Fact]
        public async Task KeyTransaction_StoresAuthorizationCodeInToken() {
            using FakeBackEnd server = new("""{"AuthorizationCode":"abc123"}""");
            CLS_BackEndEvlevia client = ClientOf(server);
            await Call(client, "keyTransaction");
            // The AuthorizationCode from the answer replaces the preset "tok".
            Assert.Equal("abc123", client.Token);
            // keyTrans is expected as a JSON boolean, while the other calls post their flag as the
            // string "true"; DeepEquals tells these apart.
            server.AssertPosted("""{"keyTrans":true,"clientKey":"key"}""");
        }

        [Fact]
        public async Task InRegisterPlatform_ReturnsIdUserAsString() {
            using FakeBackEnd server = new("""{"TicketMessage":"registered","idUser":42}""");
            // idUser arrives as the number 42 and is expected back as the string "42".
            Assert.Equal("42", await Call(ClientOf(server), "inRegisterPlatform"));
            server.AssertPosted("""{"inRegisterPlatform":"true","clientKey":"key","clientToken":"tok","userCard":"ana","passCard":"pass","emailCard":"ana@mail.test","customCamp":"custom","keyCompany":"company"}""");
        }

        [Fact]
        public async Task InCardPlatform_ReturnsTicketMessage() {
            using FakeBackEnd server = new("""{"TicketMessage":"card linked"}""");
            Assert.Equal("card linked", await Call(ClientOf(server), "inCardPlatform"));
            server.AssertPosted("""{"inCardPlatform":"true","clientKey":"key","clientToken":"tok","idUser":"42","userCard":"ana","binCard":"4111","moyeCard":"moye","keyCompany":"company"}""");
        }

        [Fact]
        public async Task CardMove_ReturnsTheRowsSent() {
            using FakeBackEnd server = new("""{"TicketMessage":{"json":"[{\"Amount\":10.5,\"Description\":\"coffee\"},{\"Amount\":-2.5,\"Description\":\"refund\"}]"}}""");
            // The json field holds a JSON array encoded as a string, which the client is expected
            // to turn into a DataTable with one row per element.
            DataTable moves = Assert.IsType<DataTable>(await Call(ClientOf(server), "cardMove"));
            Assert.Equal(2, moves.Rows.Count);
            // Comparing with the double 10.5 expects the cell to hold a double, so the column's
            // type matters as well as its value.
            Assert.Equal(10.5, moves.Rows[0]["Amount"]);
            Assert.Equal("refund", moves.Rows[1]["Description"]);
            server.AssertPosted("""{"cardMove":"true","clientKey":"key","clientToken":"tok","binCard":"4111","startDate":"2026-12-01","endDate":"2026-12-31"}""");
        }

        [Fact]
        public async Task CardMove_EmptyJsonReturnsNull() {
            using FakeBackEnd server = new("""{"TicketMessage":{"json":""}}""");
            // An empty json string is expected to yield null rather than an empty table.
            Assert.Null(await Call(ClientOf(server), "cardMove"));
        }

        [Fact]
        public async Task ApplyPay_ReturnsAuthCodeAsString() {
            using FakeBackEnd server = new("""{"Date":"2026-12-14","Auth_Code":123456}""");
            Assert.Equal("123456", await Call(ClientOf(server), "applyPay"));
            server.AssertPosted("""{"applyPay":"true","clientKey":"key","clientToken":"tok","binCard":"4111","Amount":"10.50","Description":"coffee"}""");
        }

        [Fact]
        public async Task ReversePay_ReturnsAuthCodeAsString() {
            using FakeBackEnd server = new("""{"Date":"2026-12-14","Auth_Code":654321}""");
            Assert.Equal("654321", await Call(ClientOf(server), "reversePay"));
            server.AssertPosted("""{"reversePay":"true","clientKey":"key","clientToken":"tok","binCard":"4111","Amount":"2.50","Description":"refund"}""");
        }

        [Fact]
        public async Task InCardBalance_ReturnsBalance() {
            using FakeBackEnd server = new("""{"Date":"2026-12-14","Balance":150.25}""");
            // The expected text is formatted under the current culture, so it follows the
            // machine's decimal separator.
            Assert.Equal($"{150.25m}", await Call(ClientOf(server), "inCardBalance"));
            server.AssertPosted("""{"inCardBalance":"true","clientKey":"key","clientToken":"tok","binCard":"4111"}""");
        }

        [Theory]
        [InlineData("keyTransaction")]
        [InlineData("inRegisterPlatform")]
        [InlineData("inCardPlatform")]
        [InlineData("cardMove")]
        [InlineData("applyPay")]
        [InlineData("reversePay")]
        [InlineData("inCardBalance")]
        public async Task Answers_RulesOfEveryCall(string method) {
            // An answer without the call's success field throws with the answer's ErrorMessage;
            // only a refused KeyTransaction clears Token.
            using (FakeBackEnd server = new("""{"ErrorMessage":"refused"}""")) {
                CLS_BackEndEvlevia client = ClientOf(server);
                Exception error = await Assert.ThrowsAsync<Exception>(() => Call(client, method));
                // The message is expected to carry the method name and the server's ErrorMessage
                // after "(): ".
                Assert.Equal($"BackEndRennoLio.CLS_BackEnd.{method}(): refused", error.Message);
                // Only the refused keyTransaction expects Token to become "" afterwards; every
                // other call leaves "tok".
                Assert.Equal(method == "keyTransaction" ? "" : "tok", client.Token);
            }
            // An empty body returns null and leaves Token as it was.
            using (FakeBackEnd server = new("")) {
                CLS_BackEndEvlevia client = ClientOf(server);
                // Call returns null for keyTransaction in any case, so for that call this line
                // only checks that no exception is thrown.
                Assert.Null(await Call(client, method));
                Assert.Equal("tok", client.Token);
            }
            // A non-success status throws.
            using (FakeBackEnd server = new("""{"AuthorizationCode":"abc123","TicketMessage":"ok","Date":"2026-12-14"}""", 500)) {
                // The 500 body holds the success fields of several calls, so the throw must come
                // from the status rather than from a missing field.
                Exception error = await Assert.ThrowsAsync<Exception>(() => Call(ClientOf(server), method));
                Assert.StartsWith($"BackEndRennoLio.CLS_BackEnd.{method}(): ", error.Message);
                // The status code is expected to appear somewhere in the message.
                Assert.Contains("500", error.Message);
            }
        }
    }
}
