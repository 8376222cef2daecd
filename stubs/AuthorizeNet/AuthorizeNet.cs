// Stand-in for the Authorize.Net SDK and its payment gateway, which can't be had here: it reaches
// no gateway and moves no money. One ledger in the memory of the process records each
// authorization for both gateways. Being a billing stand-in it answers unpaid (declined) unless a
// test's own call sets Gateway.Approve.
using System;
using System.Collections.Generic;

namespace AuthorizeNet {

    public enum ServiceMode { Test, Live }

    public interface IGatewayResponse {
        string ResponseCode { get; }
        string Message { get; }
        string TransactionID { get; }
        string AuthorizationCode { get; }
    }

    public class Transaction {
        public string TransactionID { get; set; }
        public int ResponseCode { get; set; }
        public string ResponseReason { get; set; }
        public string Status { get; set; }
    }

    public abstract class GatewayRequest {
        /// <summary>
        /// Carries the request out on the ledger and gives the gateway's answer.
        /// </summary>
        internal abstract IGatewayResponse Apply();

        /// <summary>
        /// Moves a recorded transaction from one of the given states to newStatus; an unknown id or
        /// any other state answers "3" and changes nothing.
        /// </summary>
        internal static IGatewayResponse Change(string id, string action, string authCode, string newStatus, params string[] from) {
            Transaction t;
            if (!Gateway.Ledger.TryGetValue(id ?? String.Empty, out t))
                return new GatewayResponse("3", "Transaction '" + id + "' is not known; it cannot be " + action + ".", id, String.Empty);
            if (Array.IndexOf(from, t.Status) < 0)
                return new GatewayResponse("3", "Transaction " + id + " is " + t.Status + "; it cannot be " + action + ".", id, String.Empty);
            t.Status = newStatus;
            return new GatewayResponse("1", "This transaction has been " + action + ".", id, authCode);
        }
    }

    public class AuthorizationRequest : GatewayRequest {
        public AuthorizationRequest(string cardNumber, string expiration, decimal amount, string description, bool includeCapture) {
            _capture = includeCapture;
        }

        public string InvoiceNum { get; set; }
        public string CustId { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string State { get; set; }
        public string FirstName { get; set; }
        public string Company { get; set; }

        internal override IGatewayResponse Apply() {
            string id = (Gateway.Ledger.Count + 1).ToString("D10");
            GatewayResponse resp = Gateway.Approve
                ? new GatewayResponse("1", "This transaction has been approved.", id, "A" + id.Substring(4))
                : new GatewayResponse("2", "This transaction has been declined: the stand-in gateway takes no payment.", id, String.Empty);
            Gateway.Ledger[id] = new Transaction {
                TransactionID = id,
                ResponseCode = int.Parse(resp.ResponseCode),
                ResponseReason = resp.Message,
                Status = !Gateway.Approve ? "declined" : _capture ? "capturedPendingSettlement" : "authorizedPendingCapture"
            };
            return resp;
        }

        private bool _capture;
    }

    public class CaptureRequest : GatewayRequest {
        public CaptureRequest(decimal amount, string transactionId, string authCode) {
            _id = transactionId;
            _authCode = authCode;
        }

        internal override IGatewayResponse Apply() {
            return Change(_id, "captured", _authCode, "capturedPendingSettlement", "authorizedPendingCapture");
        }

        private string _id;
        private string _authCode;
    }

    public class VoidRequest : GatewayRequest {
        public VoidRequest(string transactionId) {
            _id = transactionId;
        }

        internal override IGatewayResponse Apply() {
            return Change(_id, "voided", String.Empty, "voided", "authorizedPendingCapture", "capturedPendingSettlement");
        }

        private string _id;
    }

    public class Gateway {
        /// <summary>
        /// False by default, so every authorization is declined; only a test's own call sets it.
        /// </summary>
        public static bool Approve = false;

        internal static readonly Dictionary<string, Transaction> Ledger = new Dictionary<string, Transaction>();

        public Gateway(string apiLogin, string transactionKey, bool testMode) {
            CheckKeys(apiLogin, transactionKey);
        }

        public IGatewayResponse Send(GatewayRequest request) {
            return request.Apply();
        }

        internal static void CheckKeys(string apiLogin, string transactionKey) {
            if (String.IsNullOrEmpty(apiLogin) || String.IsNullOrEmpty(transactionKey))
                throw new ArgumentException("An API login and a transaction key are needed; call setKeys first.");
        }
    }

    public class ReportingGateway {
        public ReportingGateway(string apiLogin, string transactionKey, ServiceMode mode) {
            Gateway.CheckKeys(apiLogin, transactionKey);
        }

        /// <summary>
        /// Gives a copy of the recorded transaction as it stands now; an unknown id throws.
        /// </summary>
        public Transaction GetTransactionDetails(string transactionId) {
            Transaction t;
            if (!Gateway.Ledger.TryGetValue(transactionId ?? String.Empty, out t))
                throw new ArgumentException("Transaction '" + transactionId + "' is not known.");
            return new Transaction { TransactionID = t.TransactionID, ResponseCode = t.ResponseCode, ResponseReason = t.ResponseReason, Status = t.Status };
        }
    }

    internal class GatewayResponse : IGatewayResponse {
        public GatewayResponse(string code, string message, string id, string authCode) {
            ResponseCode = code;
            Message = message;
            TransactionID = id;
            AuthorizationCode = authCode;
        }

        public string ResponseCode { get; private set; }
        public string Message { get; private set; }
        public string TransactionID { get; private set; }
        public string AuthorizationCode { get; private set; }
    }
}
