using System;
using System.Collections.Generic;

public struct UniWebViewMessage {
	public UniWebViewMessage(string rawMessage) : this() {
		this.rawMessage = rawMessage;

		var parts = rawMessage.Split(new string[]{"://"}, System.StringSplitOptions.None);
		if (parts.Length >= 2) {
			this.scheme = parts[0];
			var tempString = string.Empty;
			// Since path and args parts can container "://", so all the other parts is appended to to second part of the rest of message.
			for (var i = 1; i < parts.Length; i++) {
				tempString = tempString + (i > 1 ? "://" : "") + parts[i];
			}
			var subParts = tempString.Split('?');

			// Trailing slashes are trimmed, so "close/" becomes "close"; any text after a second
			// '?' is dropped.
			this.path = subParts[0].TrimEnd('/');
	
			this.args = new Dictionary<string, string>();
			if (subParts.Length > 1) {
				var args = subParts[1].Split('&');
				foreach (var arg in args) {
					var tmp = arg.Split('=');
					// Pairs without '=' are skipped, a repeated key keeps its last value, and only
					// the part after the first '=' is kept, so "k=a=b" stores "a".
					if (tmp.Length > 1) {
						this.args[tmp[0]] = UnityEngine.WWW.UnEscapeURL(tmp[1]);
					}
				}
			}
		} else {
			// Without "://", only rawMessage is set; scheme, path and args stay null.
			UnityEngine.Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
		}
	}

	public string rawMessage { get; private set; }
   
	public string scheme	{ get; private set; }
   
	public string path		{ get; private set; }
   
	public Dictionary<string, string> args	{ get; private set; }
   
}
