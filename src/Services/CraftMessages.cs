using System;
using Newtonsoft.Json;

namespace PaintCraft.Services {
    /// <summary>
    /// Header of every message on the game socket, with the game's field names. A request carries
    /// a new Guid as requestId and its answer (messagePurpose "commandResponse") the same id; an
    /// event (messagePurpose "event") names itself in eventName.
    /// </summary>
    public class header {
        public string requestId { get; set; } = Guid.NewGuid().ToString();
        public string messagePurpose { get; set; }
        public int version { get; set; } = 1;
        public string messageType { get; set; } = "commandRequest";

        /// <summary>
        /// Only events carry it, so requests leave it out.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string eventName { get; set; }
    }

    /// <summary>
    /// A commandRequest: runs commandLine as the player.
    /// </summary>
    public class Command {
        public Command(string commandLine) {
            header = new header { messagePurpose = "commandRequest" };
            body = new commandBody { commandLine = commandLine };
        }

        public header header { get; set; }
        public commandBody body { get; set; }
    }

    public class commandBody {
        public origin origin { get; set; } = new origin();
        public string commandLine { get; set; }
        public int version { get; set; } = 1;
    }

    public class origin {
        public string type { get; set; } = "player";
    }

    /// <summary>
    /// Asks the game to send the events named body.eventName. CraftClient also reads the header of
    /// every incoming message through this shape.
    /// </summary>
    public class subscribe {
        public header header { get; set; } = new header { messagePurpose = "subscribe" };
        public eventBody body { get; set; } = new eventBody();
    }

    public class eventBody {
        public string eventName { get; set; }
    }

    /// <summary>
    /// A PlayerMessage event: type is "chat", "say", "tell"…, message the text as typed.
    /// </summary>
    public class message {
        public messageBody body { get; set; }
    }

    public class messageBody {
        public string type { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// A commandResponse whose body is read as T.
    /// </summary>
    public class response<T> where T : responseBody {
        public T body { get; set; }
    }

    /// <summary>
    /// statusCode 0 means the command succeeded; statusMessage is the text the game shows.
    /// </summary>
    public class responseBody {
        public int statusCode { get; set; }
        public string statusMessage { get; set; }
    }

    /// <summary>
    /// The block's position in a testforblock answer; nothing reads its coordinates.
    /// </summary>
    public class position {
    }
}
