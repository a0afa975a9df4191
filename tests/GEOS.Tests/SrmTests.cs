/*
 * Drives the SRM purchase-order screens through a PhoneSession, one command string at a time, and
 * checks both the rendered screen text and what the server serves afterwards. Each test opens its
 * own PhoneSession, which starts its own in-process server with its seed data, so a test begins
 * from that data rather than from an earlier test's changes. Get, Put and Order talk to that
 * server directly over HTTP at the URL held in GEOS_API_URL, so they work only while a session is
 * alive and not pointed elsewhere by Offline. Status changes are checked by reading back the
 * order's numeric status id.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace GEOS.Tests
{
    // SRM: open purchase orders, their signature, workflow, PDF and comments.
    public class SrmTests
    {
        // What the server now serves at the path.
        internal static JsonNode Get(string path)
        {
            // A new client per call, with a fixed Basic credential; GetStringAsync throws on a
            // non-success status, so a missing path fails the test rather than returning empty
            // JSON.
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("Authorization", "Basic dGVzdA==");
            return JsonNode.Parse(client.GetStringAsync(Environment.GetEnvironmentVariable("GEOS_API_URL") + path).GetAwaiter().GetResult());
        }

        // Another user moves the order meanwhile.
        static void Put(string path)
        {
            // The response is ignored, so a refused PUT passes silently; callers use it only to
            // change an order behind the phone's back and then check the effect.
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("Authorization", "Basic dGVzdA==");
            client.PutAsync(Environment.GetEnvironmentVariable("GEOS_API_URL") + path, new StringContent("{}")).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Plant and code go into the query unescaped; indexing the first element of Orders fails
        /// the test if Find returns no match.
        /// </summary>
        static JsonNode Order(string plant, string code) => Get("Purchasing/Orders/Find?Plant=" + plant + "&Code=" + code)["Orders"][0];

        [Fact]
        public void OpenOrdersAreGroupedByStatusAndFilteredByWarehouse()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("pick SRM", "tap Open Orders");
            // Pending orders of both plants show under the first group; 0099 is not among the open
            // orders listed.
            Assert.Contains("Pending approval | PO25-EARO-0042", screen);
            // A row reads status | code | supplier | date | amount with its currency sign.
            Assert.Contains("Pending approval | PO25-EAES-0101 | Cables Norte S.A. | 06/02/2025 | 476€", screen);
            Assert.DoesNotContain("PO25-EAES-0099", screen);

            screen = phone.Do("tap Approved");
            // Three approved orders across all warehouses; choosing one warehouse leaves only
            // 0102, so the count drops from 3 to 1.
            Assert.Contains("Count: 3", screen);
            screen = phone.Do("select Warehouse EWHQ");
            Assert.Contains("PO25-EAES-0102", screen);
            Assert.DoesNotContain("PO25-EARO-0041", screen);
            Assert.Contains("Count: 1", screen);

            // Amounts are compared in each order's own currency.
            screen = phone.Do("select Warehouse All", "tap ic_adjustBlue.png", "type Minimum 300", "tap Apply filter");
            // With a minimum of 300, 0103 stays and 0102 drops out; closing the filter chip
            // removes the minimum and the approved count is 3 again.
            Assert.Contains("Minimum: 300", screen);
            Assert.Contains("PO25-EAES-0103", screen);
            Assert.DoesNotContain("PO25-EAES-0102", screen);
            Assert.Contains("Count: 3", phone.Do("tap ic_closeWhite.png"));
        }

        // Only approved orders take a long press; the signature goes to the server once a plant.
        [Fact]
        public void ApprovedOrdersAreSignedTogether()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // A long press on a pending order must not start a selection, so no sign icon appears.
            var screen = phone.Do("pick SRM", "tap Open Orders", "longpress PO25-EAES-0101");
            Assert.DoesNotContain("ic_sign.png", screen);

            // The long press on an approved order asks for a confirmation first; the sign icon
            // then covers every approved order, three here across plants EAES and EARO.
            phone.Do("tap Approved", "longpress PO25-EAES-0102", "answer Ok", "tap All", "tap ic_sign.png");
            screen = phone.Do("sign", "tap Save");
            Assert.Contains("[alert] Success", screen);
            foreach (var (plant, code) in new[] { ("EAES", "PO25-EAES-0102"), ("EAES", "PO25-EAES-0103"), ("EARO", "PO25-EARO-0041") })
                Assert.Equal(44, (int)Order(plant, code)["Status"]["Id"]);
            screen = phone.Do("answer Ok", "tap Signed");
            // Four signed orders are the three just signed plus one the seed data already had
            // signed, and no row is left under Approved.
            Assert.Contains("Count: 4", screen);
            Assert.DoesNotContain("Approved |", screen);
        }

        // A rejection needs remarks; comments are kept by the server and shown again.
        [Fact]
        public void RejectionNeedsRemarksAndCommentsAreKept()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("pick SRM", "tap Open Orders", "pick PO25-EAES-0101", "tap ic_plus_white", "answer Reject");
            var screen = phone.Do("tap Send");
            Assert.Contains("(! Remarks are required", screen);
            // Sending a rejection with no remarks changes nothing: the server still has the order
            // at status id 3.
            Assert.Equal(3, (int)Order("EAES", "PO25-EAES-0101")["Status"]["Id"]);
            screen = phone.Do("type Remarks#2 Prices too high", "tap Send");
            Assert.Contains("Rejected", screen);
            // With remarks given the rejection goes through and the server's status id becomes 6.
            Assert.Equal(6, (int)Order("EAES", "PO25-EAES-0101")["Status"]["Id"]);

            phone.Do("tap Comments", "type Write Please quote again", "tap ic_sendBlue.png");
            var comments = Order("EAES", "PO25-EAES-0101")["UserComments"].AsArray();
            // The seed holds one comment, so the new one is the second, and its creator is the
            // logged-in user.
            Assert.Equal(2, comments.Count);
            Assert.Equal("Please quote again", (string)comments[1]["Contents"]);
            Assert.Equal("Laura Vidal", (string)comments[1]["Creator"]["FullName"]);
            // Leaving twice and reopening the order from the Rejected tab reloads it, so both the
            // seeded comment and the new one must come back from the server.
            screen = phone.Do("back", "back", "tap Rejected", "pick PO25-EAES-0101", "tap Comments");
            Assert.Contains("Price checked against the last order.", screen);
            Assert.Contains("Please quote again", screen);
            phone.Do("back");
        }

        // Users 21 and 303 see their plants' orders pending or approved only.
        [Fact]
        public void PurchasingUser303SeesOnlyPendingAndApprovedOrdersOfItsPlants()
        {
            using var phone = new PhoneSession();
            // A different purchasing user, whose list is narrowed by status and by plant.
            phone.LogIn("jmeyer", "Julia2026");
            var screen = phone.Do("pick SRM", "tap Open Orders");
            Assert.Contains("Pending approval", screen);
            Assert.DoesNotContain("Signed", screen);
            Assert.DoesNotContain("Rejected", screen);
            Assert.DoesNotContain("PO25-ETHQ", screen);
        }

        // Signing with no connection says so and closes the signature pop-up.
        [Fact]
        public void SigningWithoutConnectionClosesTheSignaturePopUp()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // The signature is drawn but not saved, so only the save and its alert run with no
            // server.
            phone.Do("pick SRM", "tap Open Orders", "tap Approved", "pick PO25-EAES-0102", "tap ic_plus_white", "answer Sign", "sign");
            // Offline points the app at a port with no listener for these commands only; the
            // dismissal also runs offline so the follow-up connection message appears.
            Assert.Contains("[alert] Error: Error signing", phone.Offline("tap Save"));
            var screen = phone.Offline("answer Ok");
            Assert.Contains("Error, bad connection.", screen);
            Assert.DoesNotContain("PopUpToSign", screen);
        }

        // On a phone with the Thai calendar, comment dates show in that calendar (2025 is 2568)
        // and reach the server in the Gregorian one.
        [Fact]
        public void CommentDatesOnAPhoneWithAnotherCalendar()
        {
            var culture = CultureInfo.CurrentCulture;
            // CurrentCulture is process state the app reads too; it is set before the session
            // starts and restored in finally, and the assembly disables parallel tests so no other
            // test runs under it.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                using var phone = new PhoneSession();
                phone.LogIn();
                var screen = phone.Do("pick SRM", "tap Open Orders", "pick PO25-EAES-0101", "tap Comments");
                Assert.Contains("2568", screen);
                Assert.Contains("Please quote again", phone.Do("type Write Please quote again", "tap ic_sendBlue.png"));
                // DateTime.Now.Year is the Gregorian year whatever the culture, so this proves the
                // new comment's time reached the server in the Gregorian calendar.
                Assert.StartsWith(DateTime.Now.Year + "-", (string)Order("EAES", "PO25-EAES-0101")["UserComments"][1]["CreationTime"]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ApprovedOrderIsSignedSentToTheSupplierAndItsPdfOpens()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            // Sign, then Save; the answer that follows dismisses the success alert.
            phone.Do("pick SRM", "tap Open Orders", "tap Approved", "pick PO25-EAES-0102", "tap ic_plus_white", "answer Sign", "sign", "tap Save");
            var screen = phone.Do("answer Ok");
            Assert.Contains("Signed", screen);
            var order = Order("EAES", "PO25-EAES-0102");
            Assert.Equal(44, (int)order["Status"]["Id"]);

            screen = phone.Do("tap ic_plus_white", "answer Send to supplier");
            Assert.Contains("Sent to supplier", screen);
            // Sending to the supplier moves the order from status id 44 to 5.
            Assert.Equal(5, (int)Order("EAES", "PO25-EAES-0102")["Status"]["Id"]);

            phone.Do("tap PDF");
            // The app writes the PDF into the documents folder under the session's home, named
            // after the order code.
            var pdf = File.ReadAllText(Path.Combine(phone.Home, "documents", "PO25-EAES-0102.pdf"));
            Assert.StartsWith("%PDF", pdf);
            // The line and signer texts are matched in the raw file, so this depends on the PDF
            // body being written uncompressed.
            Assert.Contains("(TRM-RING-M6  1200 x 0.18 = 216)", pdf);
            Assert.Contains("Signed by Laura Vidal", pdf);

            // Back in the list the order has moved from its group to a new one.
            screen = phone.Do("back");
            Assert.Contains("Sent to supplier", screen);
            Assert.DoesNotContain("PO25-EAES-0102", phone.Do("tap Approved"));
        }

        // An order that was never exported has no PDF; the transition from pending is the
        // workflow's and the list follows it.
        [Fact]
        public void PendingOrderHasNoPdfAndApprovalMovesItToApproved()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("pick SRM", "tap Open Orders", "pick PO25-EAES-0101");
            var screen = phone.Do("tap PDF");
            Assert.Contains("[alert] No pdf", screen);
            // No file is written for an order that has no PDF.
            Assert.False(File.Exists(Path.Combine(phone.Home, "documents", "PO25-EAES-0101.pdf")));

            screen = phone.Do("answer Ok", "tap ic_plus_white");
            // A pending order's workflow menu offers Approve and Reject but no Sign.
            Assert.Contains("[Approve][Reject]", screen);
            Assert.DoesNotContain("Sign]", screen);
            screen = phone.Do("answer Approve");
            Assert.Contains("Approved", screen);
            Assert.Equal(4, (int)Order("EAES", "PO25-EAES-0101")["Status"]["Id"]);
            Assert.Contains("PO25-EAES-0101", phone.Do("back", "tap Approved"));
        }

        // The server refuses a transition from a status the order has left: the page says why
        // and keeps what it showed.
        [Fact]
        public void TransitionRefusedByTheServerChangesNothing()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            phone.Do("pick SRM", "tap Open Orders", "pick PO25-EAES-0101");
            // Approves the order with id 5001 in EAES directly on the server, which the later
            // check shows is 0101; the phone still shows it as pending.
            Put("Purchasing/Orders/Transition?IdPO=5001&IdTransition=4&PlantOwner=EAES");
            var screen = phone.Do("tap ic_plus_white", "answer Approve");
            Assert.Contains("[alert] Error: Transition Approve is not allowed from status Approved", screen);
            screen = phone.Do("answer Ok");
            Assert.Contains("Pending approval", screen);
            // The refused second approval leaves the server at status id 4 and the page at its old
            // status.
            Assert.Equal(4, (int)Order("EAES", "PO25-EAES-0101")["Status"]["Id"]);
        }

        // An order in another currency shows its lines and total converted to the user's.
        [Fact]
        public void OrderDetailConvertsToThePreferredCurrencyAndShowsTheProduct()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("pick SRM", "tap Open Orders", "tap Approved", "pick PO25-EAES-0103");
            // Every pair follows one rate: 280.80 × 0.92 = 258.34 and 463.80 × 0.92 = 426.70 after
            // rounding to cents.
            Assert.Contains("463.80 $", screen);
            screen = phone.Do("tap Show conversion");
            Assert.Contains("280.80$ | 258.34 EUR", screen);
            Assert.Contains("426.70 EUR", screen);

            // Picking a line's product opens a product pop-up, and back closes it.
            screen = phone.Do("pick HSG-4W-SL");
            Assert.Contains("== popup PopUpShowProduct", screen);
            Assert.DoesNotContain("PopUpShowProduct", phone.Do("back"));
        }
    }
}
