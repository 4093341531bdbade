// Stand-in for the MvvmCross Messenger plugin (not served here): IMvxMessenger - Publish a message
// to every subscriber of its type; Subscribe returns a token (disposing it unsubscribes). A weak
// subscription (the default) lasts while its token is kept; a strong one until unsubscribed.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    public enum MvxReference
    {
        Weak,
        Strong,
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _dispose;
        private readonly object _keepAlive;

        internal MvxSubscriptionToken(Guid id, Action dispose, object keepAlive)
        {
            Id = id;
            _dispose = dispose;
            _keepAlive = keepAlive;
        }

        public Guid Id { get; }

        public void Dispose() => _dispose();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;

        /// <summary>As Subscribe, the delivery running on the main thread.</summary>
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly object _gate = new object();
        private readonly Dictionary<Guid, Subscription> _subscriptions = new Dictionary<Guid, Subscription>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, false);
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, true);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            Remove(subscriptionToken.Id);
        }

        /// <summary>Delivers to the subscribers of TMessage (and of its base message types); dead weak ones are dropped.</summary>
        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            List<Subscription> matching;
            lock (_gate)
            {
                foreach (var dead in _subscriptions.Values.Where(s => !s.IsAlive).ToList())
                    _subscriptions.Remove(dead.Id);
                // Matches on the message's runtime type, so subscribers to a base message type
                // receive it too. MvvmCross's hub, unlike this stub, delivers only to
                // subscriptions made for exactly TMessage.
                matching = _subscriptions.Values.Where(s => s.MessageType.IsInstanceOfType(message)).ToList();
            }
            foreach (var subscription in matching)
                subscription.Deliver(message);
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, string tag, bool onMainThread)
            where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));
            var id = Guid.NewGuid();
            Action<object> deliver = message => deliveryAction((TMessage)message);
            var subscription = new Subscription(id, typeof(TMessage), tag, deliver, reference == MvxReference.Strong, onMainThread);
            lock (_gate)
                _subscriptions[id] = subscription;
            // The token holds the delivery: a weak subscription lives as long as its token.
            return new MvxSubscriptionToken(id, () => Remove(id), deliver);
        }

        private void Remove(Guid id)
        {
            lock (_gate)
                _subscriptions.Remove(id);
        }

        private sealed class Subscription
        {
            private readonly Action<object> _strong;
            private readonly WeakReference<Action<object>> _weak;
            private readonly bool _onMainThread;

            public Subscription(Guid id, Type messageType, string tag, Action<object> deliver, bool strong, bool onMainThread)
            {
                Id = id;
                MessageType = messageType;
                Tag = tag;
                _onMainThread = onMainThread;
                if (strong)
                    _strong = deliver;
                else
                    _weak = new WeakReference<Action<object>>(deliver);
            }

            public Guid Id { get; }

            public Type MessageType { get; }

            public string Tag { get; }

            public bool IsAlive => _strong != null || _weak.TryGetTarget(out _);

            public void Deliver(object message)
            {
                var action = _strong;
                if (action == null && !_weak.TryGetTarget(out action))
                    return;
                if (_onMainThread && Mvx.IoCProvider.TryResolve(out IMvxMainThreadAsyncDispatcher dispatcher))
                    dispatcher.ExecuteOnMainThreadAsync(() => action(message));
                else
                    action(message);
            }
        }
    }
}
