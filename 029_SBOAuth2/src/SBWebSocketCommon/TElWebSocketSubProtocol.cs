/*
 * Extends a WebSocket option with an owning socket and a message-received event whose handlers are
 * reached through DoMsgReceived.
 */
using System;

namespace SBWebSocketCommon {
    public class TElWebSocketSubProtocol : TElWebSocketOption {
        protected internal TElWebSocketBase FOwner;
        protected internal TSBWSMsgReceivedEvent FOnMsgReceived;
        /// <summary>
        /// Does nothing while no handler is subscribed.
        /// </summary>
        protected internal void DoMsgReceived(TElWebSocketMessage Msg) {
            if (FOnMsgReceived != null) {
                FOnMsgReceived(this, Msg);
            }
        }

        /// <summary>
        /// Always creates the base type, even from a subclass; Assign copies the option settings
        /// and the owner reference is shared, not duplicated.
        /// </summary>
        public virtual TElWebSocketSubProtocol Clone() {
            TElWebSocketSubProtocol Result = new TElWebSocketSubProtocol();
            Result.Assign(this);
            Result.FOwner = this.FOwner;
            return Result;
        }

        public TElWebSocketBase Owner{
             get { return FOwner; }
        }

        public event TSBWSMsgReceivedEvent OnMessageReceived {
            // Removing the last handler leaves the field null.
            add { FOnMsgReceived = Delegate.Combine(FOnMsgReceived, value) as TSBWSMsgReceivedEvent; }
            remove { FOnMsgReceived = Delegate.Remove(FOnMsgReceived, value) as TSBWSMsgReceivedEvent; }
        }
        public TElWebSocketSubProtocol()
            : base() { }

        public TElWebSocketSubProtocol(int APriority) : base(APriority) { }
        
    }
}
