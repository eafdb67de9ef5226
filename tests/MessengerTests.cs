/*
 * Drives the messenger through scripted host runs and checks what they print. Each test builds one
 * script from the game screen, page callbacks such as SignInSucceeded, addContact and AddMessage,
 * clicks, typed text and frame waits. It runs the script once, then checks the log of page calls
 * and the dumps, which come back in the order their dump commands appear. Listed turns a dump into
 * comma-joined contact names, so list order is checked with one comparison.
 */
using System.Text.RegularExpressions;
using Xunit;

public class MessengerTests
{
    const string Start = HostRun.GameScreen;
    /// <summary>
    /// Fields are split on "|". Zed and Bob carry presence group 1 and Amy group 2, and the third
    /// field is the address the page calls use later, such as bob@x.
    /// </summary>
    const string Contacts = "page addContact Zed|(Online)|zed@x|I am Zed|u|1\npage addContact Amy|(Offline)|amy@x|gone|u|2\npage addContact Bob|(Online)|bob@x|hi|u|1\n";

    // The contacts' display names as the list shows them, top to bottom.
    static string Listed(string dump)
    {
        // For a dump line TextBlock txtDisplayName @10,20 80x16 "Bob" the group captures Bob.
        // Matches keep dump order, so the joined string reads top to bottom.
        return string.Join(",", Regex.Matches(dump, "TextBlock txtDisplayName @\\d+,\\d+ \\S+ \"([^\"]*)\"").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void SignInContactsComposeReceiveReplyAndSignInAgain()
    {
        // The first lbFriends.txtDisplayName click lands on Bob, the top listed name, as the bob@x
        // calls show. Replying through msg1 reaches Zed, whose message came second. The second
        // sign-in resends the contacts with Amy online in group 1.
        string output = HostRun.Run(Start + "click imgMessenger\npage SignInSucceeded me@x|Me\n" + Contacts +
            "click recFriendsOnline\nframes 40\nclick butOnlineOnly\ndump\n" +
            "click lbFriends.txtDisplayName\nclick lbFriends.txtDisplayName\ntext popSendMessage.txtMessage hi {there}\nclick popSendMessage.butSend\n" +
            "frames 120\npage AddMessage Zed|ok|zed@x\nframes 60\ndump\n" +
            "click msg1.imgReply\ntext popSendMessage.txtMessage thanks\nclick popSendMessage.butSend\n" +
            "click recFriendsOnline\nframes 40\npage SignedOut bye\npage SignInSucceeded me@x|Me\n" + Contacts.Replace("Offline)|amy@x|gone|u|2", "Online)|amy@x|gone|u|1") +
            "click recFriendsOnline\nframes 40\ndump\n");
        var dumps = HostRun.Dumps(output);
        Assert.DoesNotContain("Error", output);
        // (.*\n)* lets any lines come in between, so this holds only if the panel shows before the
        // SignInSucceeded call and is hidden after it.
        Assert.Matches("page: #signInPanel style display=\n(.*\n)*page -> MessengerCallback\\(SignInSucceeded.*\npage: #signInPanel style display=none", output);
        // With online only, Amy (Offline, group 2) is left out and Bob sorts before Zed. The next
        // check shows the count still includes her.
        Assert.Equal("Bob,Zed", Listed(dumps[0]));
        Assert.Contains("\"3 friends\"", dumps[0]);
        Assert.Contains("page: SLtoJS_PrepareConversation(bob@x)\npage: SLtoJS_AddMessage(bob@x, hi {there})\n", output);
        Assert.Contains("\"You said to Bob:\"", dumps[1]);
        Assert.Contains("\"Zed says:\"", dumps[1]);
        Assert.Contains("page: SLtoJS_PrepareConversation(zed@x)\npage: SLtoJS_AddMessage(zed@x, thanks)\n", output);
        // The count stays 3 after the second sign-in, so the resent contacts replace the earlier
        // ones rather than adding to them.
        Assert.Equal("Amy,Bob,Zed", Listed(dumps[2]));
        Assert.Contains("\"3 friends\"", dumps[2]);
    }

    // Presence group first ("1" online, then "2"), each by name; an empty name shows the UID; five fields
    // read the personal message (field 3) and no PresenceSort; an update changes the listed contact at once.
    [Fact]
    public void ContactFieldsSortingAndUpdate()
    {
        string output = HostRun.Run(Start + "page SignInSucceeded me@x\npage addContact Zed|(Online)|zed@x|z|u|1\npage addContact Cy|(Offline)|cy@x|c|u|2\n" +
            "page addContact |(Online)|Ann|a|u|1\npage addContact Amy|(Offline)|amy@x|gone|u|2\npage addContact Bob|(Busy)|bob@x|b|u|1\n" +
            "click recFriendsOnline\nframes 40\ndump\n" +
            "page addContact Five|(Online)|five@x|five fields|u\npage updateContact Bobby|(Away)|bob@x|out|u\ndump\n" +
            "click butOnlineOnly\nclick butOnlineOnly\ndump\n");
        var dumps = HostRun.Dumps(output);
        Assert.DoesNotContain("Error", output);
        // Group 1 holds Zed, the nameless contact shown as Ann, and Bob (Busy); group 2 holds Cy
        // and Amy. Sorting each group by name gives Ann,Bob,Zed then Amy,Cy.
        Assert.Equal("Ann,Bob,Zed,Amy,Cy", Listed(dumps[0]));
        Assert.Contains("\"6 friends\"", dumps[1]);
        Assert.Equal("Ann,Bobby,Zed,Amy,Cy", Listed(dumps[1]));
        Assert.Contains("\"out\"", dumps[1]);
        // The five-field contact is counted in dumps[1] but not listed there. It shows once the
        // online-only button has been pressed twice.
        Assert.Contains("Five", Listed(dumps[2]).Split(','));
        Assert.Contains("\"five fields\"", dumps[2]);
    }

    // "name|text|from": the last http:// word is the message's link; reply goes to the sender; an empty
    // reply is not sent; remove takes one message out; with history collapsed only the newest shows.
    [Fact]
    public void IncomingMessagesLinkReplyRemoveAndHistory()
    {
        string output = HostRun.Run(Start + "page SignInSucceeded me@x\npage AddMessage Amy|look http://localhost/linerider/?movieId=abc now|amy@x\n" +
            "page AddMessage Zed|plain|zed@x\nframes 60\ndump\nclick msg0.canLink\nclick msg1.imgReply\ndump\nclick popSendMessage.butSend\n" +
            "click msg0.btnRemove\nframes 60\ndump\nclick imgHistory\npage AddMessage Cy|third|cy@x\nframes 60\ndump\n");
        var dumps = HostRun.Dumps(output);
        Assert.DoesNotContain("Error", output);
        Assert.Contains("\"Amy says:\"", dumps[0]);
        Assert.Contains("\"look http://localhost/linerider/?movieId=abc now\"", dumps[0]);
        Assert.Single(Regex.Matches(dumps[0], "Canvas canLink"));
        // The trailing word "now" is not part of the navigated link.
        Assert.Contains("page: Navigate http://localhost/linerider/?movieId=abc\n", output);
        Assert.Contains("page: SLtoJS_PrepareConversation(zed@x)", output);
        Assert.Contains("\"To: Zed\"", dumps[1]);
        // The reply click already prepared the conversation; the empty send adds no message at
        // all.
        Assert.DoesNotContain("SLtoJS_AddMessage", output);
        Assert.Contains("\"The message was not sent: it was empty.\"", dumps[2]);
        Assert.DoesNotContain("\"Amy says:\"", dumps[2]);
        // Of the two messages, one is left after the remove.
        Assert.Contains("TextBlock lblMessagesInQueue @590,518 7x16 \"1\"", dumps[2]);
        Assert.DoesNotContain("\"Zed says:\"", dumps[3]);
        Assert.Contains("\"Cy says:\"", dumps[3]);
    }
}
