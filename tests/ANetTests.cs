/*
 * Drives ANet against the AuthorizeNet gateway ledger and checks its return codes: 2 when a call
 * reached the gateway, whatever the gateway answered, and 1 with a message in lastErrorMsg when it
 * did not. Helpers build a keyed test-mode ANet and a card authorization of 19.99, and read a
 * transaction's status back from the ledger.
 */
using IXRORIO.Profits.ANet;
using Xunit;

// The stand-in's Approve switch and ledger are static, so all tests that use them stay in this class.
public class ANetTests {
    static ANet Connected() {
        ANet anet = new ANet();
        anet.setKeys("login", "key");
        anet.setTestMode();
        return anet;
    }

    static AuthData Auth(bool capture) {
        AuthData auth = new AuthData();
        auth.Card("4111111111111111", "12/30");
        auth.amt(19.99m);
        auth.InvNo("INV-1");
        if (capture) auth.modeAuthAndCap(); else auth.modeAuthOnly();
        return auth;
    }

    static string Status(ANet anet, string id) {
        ITrans trans;
        // Asserting 2 here makes a lookup of an unknown id fail the calling test rather than hand
        // back a null status.
        Assert.Equal(2, anet.getTransState(id, out trans));
        return trans.status();
    }

    [Fact]
    public void DeclinesByDefault() {
        ANet anet = Connected();
        AuthData auth = Auth(false);

        // The call itself answers 2 while the gateway's own code is "2", a decline, because
        // Approve is false.
        Assert.Equal(2, anet.Authorize(auth));
        Assert.Equal("2", auth.TransResponse());
        Assert.NotEmpty(auth.TransactionID());
        Assert.Equal("declined", Status(anet, auth.TransactionID()));
    }

    [Fact]
    public void ApprovedAuthorizationIsCapturedThenVoided() {
        // Approve is static, so the finally block resets it; left true, later tests would no
        // longer see declines.
        AuthorizeNet.Gateway.Approve = true;
        try {
            ANet anet = Connected();
            AuthData auth = Auth(false);
            Assert.Equal(2, anet.Authorize(auth));
            Assert.Equal("authorizedPendingCapture", Status(anet, auth.TransactionID()));

            CaptureData capture = new CaptureData();
            capture.amt(19.99m);
            capture.transId(auth.TransactionID());
            // The approval carried an authorization code built from the transaction id, and
            // capture passes it back.
            capture.authCode(auth.TransAuthCode());
            Assert.Equal(2, anet.Capture(capture));
            Assert.Equal("1", capture.TransResponse());
            Assert.Equal("capturedPendingSettlement", Status(anet, auth.TransactionID()));

            CancelData cancel = new CancelData();
            cancel.transId(auth.TransactionID());
            Assert.Equal(2, anet.Void(cancel));
            Assert.Equal("1", cancel.TransResponse());
            Assert.Equal("voided", Status(anet, auth.TransactionID()));

            // Authorization with capture goes straight to capturedPendingSettlement, with no
            // separate capture step.
            AuthData sale = Auth(true);
            Assert.Equal(2, anet.Authorize(sale));
            Assert.Equal("capturedPendingSettlement", Status(anet, sale.TransactionID()));
        }
        finally {
            AuthorizeNet.Gateway.Approve = false;
        }
    }

    [Fact]
    public void ErrorsAreReported() {
        ANet anet = new ANet();
        AuthData auth = Auth(false);
        // With no keys set, the test expects Authorize to answer 1 and leave a message.
        Assert.Equal(1, anet.Authorize(auth));
        Assert.NotEmpty(anet.lastErrorMsg());

        anet.setKeys("login", "key");
        Assert.Equal(2, anet.Authorize(auth));

        ITrans trans;
        Assert.Equal(1, anet.getTransState("no-such-id", out trans));
        Assert.Null(trans);

        CancelData cancel = new CancelData();
        cancel.transId("no-such-id");
        // An unknown id still reaches the gateway, so Void answers 2 and the refusal shows only as
        // response "3".
        Assert.Equal(2, anet.Void(cancel));
        Assert.Equal("3", cancel.TransResponse());
    }
}
