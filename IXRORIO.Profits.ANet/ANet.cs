/*
 * Wraps the AuthorizeNet SDK behind COM-visible interfaces so that a COM client can authorize,
 * capture and void card payments and look up a transaction's state. The caller fills an AuthData,
 * CaptureData or CancelData object through its setters and passes it to ANet.Authorize, Capture or
 * Void. ANet then has the object build its SDK request, sends it through a gateway it creates on
 * first use, and stores the response back on that same object, where the caller reads the
 * transaction ID, code and message. ANet catches failures, keeps the exception for lastErrorMsg
 * and returns 1, and it returns 2 on success. Keys and mode must be set before the first send,
 * because the gateway is built once with the values current at that moment.
 */
using System;
using System.Runtime.InteropServices;
using AuthorizeNet;

namespace IXRORIO.Profits.ANet {

    //      ****************              interfaces

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITrans {
        /// <summary>
        /// A read-only view of one transaction's details as returned by the reporting lookup in
        /// ANet.getTransState.
        /// </summary>
        string  id();
        int     responseCode();
        string  responseReasonText();
        string  status();
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IANet {
        void    setKeys(string apiLogin, string transKey);
        void    setLiveMode();
        void    setTestMode();
        /// <summary>
        /// Returns 2 and fills trans on success; returns 1 and sets trans to null on any failure,
        /// with the exception's message available from lastErrorMsg.
        /// </summary>
        int     getTransState(string transId, out ITrans trans);
        /// <summary>
        /// These three return 2 or 1 rather than the gateway's answer; the gateway's result is read
        /// afterwards from the same request object passed in.
        /// </summary>
        int     Authorize(IAuthData req);
        int     Capture(ICaptureData req);
        int     Void(ICancelData req);
        string  lastErrorMsg();
    }

    //  request-response

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRequest {
        /// <summary>
        /// Builds the SDK request from the fields stored on the implementing object; ANet.Send
        /// calls this just before sending.
        /// </summary>
        GatewayRequest create_request();
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IResponse {
        void    setResponse(IGatewayResponse resp);
        string  TransactionID();
        string  TransResponse();
        string  TransMsg();
        string  TransAuthCode();
    }

    /// <summary>
    /// ANet casts each request argument to this combined interface, so every request class passed
    /// to ANet must implement it as well.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRR : IRequest, IResponse {}

    //                  Authorize

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAuthData {
        void Card(string no, string exp);
        void amt(decimal amt);
        void InvNo(string inv);
        void Desc(string desc);
        /// <summary>
        /// Selects the capture flag handed to the SDK authorization request; with neither call the
        /// flag stays false.
        /// </summary>
        void modeAuthOnly();
        void modeAuthAndCap();
        void CustID(string cid);
        void HolderName(string hn);
        void CompanyName(string c);
        void Addr(string addr, string city, string state, string zip);
        /// <summary>
        /// Called by ANet after a send; until then the getters below return empty strings.
        /// </summary>
        void setResponse(IGatewayResponse resp);
        string TransactionID();
        string TransResponse();
        string TransMsg();
        string TransAuthCode();
    }

    //                  Capture

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICaptureData {
        void amt(decimal amt);
        void transId(string id);
        void authCode(string code);
        void setResponse(IGatewayResponse resp);
        string TransactionID();
        string TransResponse();
        string TransMsg();
        string TransAuthCode();
    }
    
    //              Void

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICancelData {
        void transId(string id);
        void setResponse(IGatewayResponse resp);
        string TransResponse();
        string TransMsg();
    }


    //      ****************              implementations

    [ProgId("IXRORIO.Profits.ANet.Transaction")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Transaction : ITrans {
        /// <summary>
        /// Holds the SDK transaction and reads each property from it on every call rather than
        /// copying values.
        /// </summary>
        public Transaction(AuthorizeNet.Transaction trans) {
            _trans = trans;
        }

        public string   id()                    { return _trans.TransactionID; }
        public int      responseCode()          { return _trans.ResponseCode; }
        public string   responseReasonText()    { return _trans.ResponseReason; }
        public string   status()                { return _trans.Status; }

        private AuthorizeNet.Transaction _trans;
    }

    //                  Void

    [ProgId("IXRORIO.Profits.ANet.CancelData")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class CancelData : ICancelData, IRR {
        public void transId(string id) {
            _transid = id;
        }

        public AuthorizeNet.GatewayRequest create_request() {
            // Uses whatever ID was last set; if transId was never called this is the empty string.
            return new AuthorizeNet.VoidRequest(_transid);
        }

        public void setResponse(IGatewayResponse resp) {
            _resp = resp;
        }

        /// <summary>
        /// Each getter returns String.Empty while no response has been stored, so an empty result
        /// can also mean no send has completed on this object.
        /// </summary>
        public string TransResponse() { if (null == _resp) return String.Empty; else return _resp.ResponseCode; }
        public string TransMsg() { if (null == _resp) return String.Empty; else return _resp.Message; }
        public string TransactionID() { if (null == _resp) return String.Empty; else return _resp.TransactionID; }
        public string TransAuthCode() { if (null == _resp) return String.Empty; else return _resp.AuthorizationCode; }

        private string _transid = String.Empty;
        private IGatewayResponse _resp = null;
    }

    //                  Capture

    [ProgId("IXRORIO.Profits.ANet.CaptureData")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class CaptureData : ICaptureData, IRR {
        public void amt(decimal amt) {
            _amt = amt;
        }

        public void transId(string id) {
            _transid = id;
        }

        public void authCode(string code) {
            _authcode = code;
        }

        public AuthorizeNet.GatewayRequest create_request() {
            // The amount defaults to 0 and both strings default to empty when their setters were
            // not called.
            return new AuthorizeNet.CaptureRequest(_amt, _transid, _authcode);
        }

        public void setResponse(IGatewayResponse resp) {
            _resp = resp;
        }

        public string TransactionID() { if (null == _resp) return String.Empty; else return _resp.TransactionID; }
        public string TransResponse() { if (null == _resp) return String.Empty; else return _resp.ResponseCode; }
        public string TransMsg() { if (null == _resp) return String.Empty; else return _resp.Message; }
        public string TransAuthCode() { if (null == _resp) return String.Empty; else return _resp.AuthorizationCode; }

        private decimal _amt;
        private string _transid = String.Empty;
        private string _authcode = String.Empty;
        private IGatewayResponse _resp = null;
    }

    //              Authorize

    [ProgId("IXRORIO.Profits.ANet.AuthData")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class AuthData : IAuthData, IRR {
        public AuthorizeNet.GatewayRequest create_request() {
            // _capture is false unless modeAuthAndCap was called, so by default the request
            // authorizes without capturing.
            AuthorizeNet.AuthorizationRequest req = new AuthorizeNet.AuthorizationRequest(_card, _exp, _amt, _desc, _capture);

            // Optional fields are set after construction; any that were never supplied are sent as
            // empty strings.
            req.InvoiceNum = _invno;
            req.CustId = _custid;
            req.Address = _addr;
            req.City = _city;
            req.Zip = _zip;
            req.State = _st;
            // The whole holder name goes into FirstName; for example, "Ann Lee" is stored there
            // unsplit and no last name is set.
            req.FirstName = _holder;
            req.Company = _company;

            return req;
        }

        public void Card(string no, string exp) {
            _card = no;
            _exp = exp;
        }

        public void amt(decimal amt) {
            _amt = amt;
        }

        public void InvNo(string inv) {
            _invno = inv;
        }

        public void Desc(string desc) {
            _desc = desc;
        }

        public void AuthOnly() {
        }

        public void CustID(string id) {
            _custid = id;
        }

        public void HolderName(string hn) {
            _holder = hn;
        }

        public void CompanyName(string c) {
            _company = c;
        }

        /// <summary>
        /// All four address parts are replaced together, so a call with an empty city clears any
        /// city set earlier.
        /// </summary>
        public void Addr(string addr, string city, string state, string zip) {
            _addr = addr;
            _city = city;
            _st = state;
            _zip = zip;
        }

        public void modeAuthOnly() {
            _capture = false;
        }

        public void modeAuthAndCap() {
            _capture = true;
        }

        public void setResponse(IGatewayResponse resp) {
            _resp = resp;
        }

        public string TransactionID() { if (null == _resp) return String.Empty; else return _resp.TransactionID; }
        public string TransResponse() { if (null == _resp) return String.Empty; else return _resp.ResponseCode; }
        public string TransMsg() { if (null == _resp) return String.Empty; else return _resp.Message; }
        public string TransAuthCode() { if (null == _resp) return String.Empty; else return _resp.AuthorizationCode; }

        private string _card = String.Empty;
        private string _exp = String.Empty;
        private decimal _amt = 0;
        private string _invno = String.Empty;
        private string _desc = String.Empty;
        private string _custid = String.Empty;
        private string _holder = String.Empty;
        private string _addr = String.Empty;
        private string _city = String.Empty;
        private string _zip = String.Empty;
        private string _st = String.Empty;
        private string _company = String.Empty;
        private bool _capture = false;
        private IGatewayResponse _resp = null;
    }

    [ProgId("IXRORIO.Profits.ANet.ANet")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ANet : IANet {
        /// <summary>
        /// Must come before the first Authorize, Capture or Void, since the cached gateway keeps
        /// the keys it was built with; getTransState reads them afresh on each call.
        /// </summary>
        public void setKeys(string api, string trans) {
            _apiLogin = api;
            _transactionKey = trans;
        }

        public void setLiveMode() {
            _mode = ServiceMode.Live;
        }

        public void setTestMode() {
            _mode = ServiceMode.Test;
        }

        public string lastErrorMsg() {
            // _last stays null until the first failure and a later success does not reset it, so
            // check the returned code before reading this message.
            if (null == _last) return String.Empty;
            return _last.Message;
        }

        public int getTransState(string transId, out ITrans otrans) {
            try {
                // A new reporting gateway is made on every call, so it always uses the current
                // keys and mode, unlike the cached send gateway.
                AuthorizeNet.ReportingGateway reporting = new AuthorizeNet.ReportingGateway(_apiLogin, _transactionKey, _mode);

                otrans = new Transaction(reporting.GetTransactionDetails(transId));

                return ok;
            }
            catch (Exception e) {
                setError(e);
                otrans = null;
                return error;
            }
        }

        public int Authorize(IAuthData req) {
            // The cast happens outside Send's try block, so if the argument does not also
            // implement IRR the exception reaches the caller instead of being recorded.
            return Send((IRR)req);
        }

        public int Capture(ICaptureData req) {
            return Send((IRR)req);
        }

        public int Void(ICancelData req) {
            return Send((IRR)req);
        }

        //      ****************              internals

        private AuthorizeNet.Gateway gate {
            get {
                // The gateway is created once with a boolean test flag derived from _mode; for
                // example, calling setLiveMode before the first send gives false, while calling it
                // after leaves the gateway in test mode.
                if (null == _gate) {
                    _gate = new AuthorizeNet.Gateway(_apiLogin, _transactionKey, (AuthorizeNet.ServiceMode.Test == _mode));
                }
                return _gate;
            }
        }

        private void setError(Exception e) {
            _last = e;
        }

        /// <summary>
        /// The steps are build, send, then store the response; if building or sending throws,
        /// setResponse is skipped and the object keeps any response from an earlier send.
        /// </summary>
        private int Send(IRR parm) {
            try {
                GatewayRequest req = parm.create_request();

                IGatewayResponse resp = gate.Send(req);

                parm.setResponse(resp);

                return ok;
            }
            catch (Exception e) {
                setError(e);
                return error;
            }
        }

        private string _apiLogin = String.Empty;
        private string _transactionKey = String.Empty;
        /// <summary>
        /// Mode defaults to Test, so live traffic needs an explicit setLiveMode before the first
        /// send.
        /// </summary>
        private AuthorizeNet.ServiceMode _mode = ServiceMode.Test;
        private AuthorizeNet.Gateway _gate = null;

        /// <summary>
        /// Status codes returned across the COM interface: 1 means failure and 2 means success.
        /// </summary>
        private const int error = 1;
        private const int ok = 2;
        private const int pending = 3;
        private Exception _last;
    }


}
