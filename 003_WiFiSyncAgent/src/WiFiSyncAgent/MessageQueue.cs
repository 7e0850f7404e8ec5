using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WiFiSyncAgent
{
    /******************************************************************
  This queue is a bounded blocking queue derived from ACE(ADAPTIVE
  Communication Environment)
 ******************************************************************/
    public class MessageQueue<TMessage> where TMessage : class
    {
        /// <summary>
        /// The numeric values matter because de_activate_i returns the previous state as an int,
        /// e.g. 1 when closing an active queue.
        /// </summary>
        enum QueueState : uint
        {
            ACTIVATED = 1,
            DEACTIVATED = 2,
            PULSED = 3
        }

        private QueueState state_;

        private List<TMessage> dataList_;

        private int maxSize_ = 1000;

        private object enQueueLock_ = new Object();

        private object deQueueLock_ = new Object();

        private AutoResetEvent NotEmptyWaitHandle_;

        private AutoResetEvent NotFullWaitHandle_;

        // pre: none
        // post: a MessageQueue instance is created with its list and wait handles
        public MessageQueue()
        {
            dataList_ = new List<TMessage>();
            NotEmptyWaitHandle_ = new AutoResetEvent(false);
            NotFullWaitHandle_ = new AutoResetEvent(false);

            // initial state of the queue is ACTIVATED
            open();
        }

        ~MessageQueue()
        {
            if (NotFullWaitHandle_ != null)
                NotFullWaitHandle_.Set();

            if (NotEmptyWaitHandle_ != null)
                NotEmptyWaitHandle_.Set();

            NotEmptyWaitHandle_.Close();
            NotFullWaitHandle_.Close();
            NotFullWaitHandle_ = null;
            NotEmptyWaitHandle_ = null;
        }


        // pre: none
        // post: status of the queue is ACTIVATED and returns 0
        public int open()
        {
            // open resets the state without taking a lock, so it can also reactivate a closed
            // queue.
            this.state_ = QueueState.ACTIVATED;

            return 0;
        }

        // pre: none
        // post: the queue is deactivated and the previous state is returned
        public int close()
        {
            lock (this)
            {
                return de_activate_i();
            }
        }


        #region
        // pre: _message ! = null && this->state_ = ACTIVATED
        // post: no specific span value was given, call en_queue_i function to insert
        //       element to the tail of the queue, returns -1 if _message value is null
        //       or queue is not in ACTIVATED state, another thread instance is awake 
        //       and returns the number of queue size
        public int en_queue(TMessage _message)
        {
            // TimeSpan.Zero here means wait without limit, not return at once when full.
            return en_queue(_message, TimeSpan.Zero);
        }


        // pre: _message ! = null && this->state_ = ACTIVATED
        // post: waits while the queue is full (until it is closed if span <= zero,
        //       otherwise up to span), then puts the message to the queue and returns
        //       the number of messages on the queue
        public int en_queue(TMessage _message, TimeSpan _span)
        {
            //-------------------------------------------------------------------
            int result = -1;
            // A null message or a deactivated queue returns -1 without waiting.
            if (state_ == QueueState.DEACTIVATED || _message == null)
                return result;

            // Writers are serialised, so at most one of them waits on NotFullWaitHandle_ while the
            // others wait on this lock.
            lock (this.enQueueLock_)
            {
                // Wait while the queue is full.      
                if (wait_not_full_cond(_span) == -1)
                    return result; // Failure occurred, return error.

                result = en_queue_i(_message);
            }

            return result;
        }

        // pre: none
        // post: this NotEmptyWaitHandle_ is signaled for threads waiting by dequeue()
        private int signal_dequeue_waiters()
        {
            if (NotEmptyWaitHandle_.Set() == false)
                return -1;

            return 0;
        }

        // pre: _message != null
        // post: write a message to queue to which a local queue pointer is assigned
        //       and return the number of this queue
        private int en_queue_i(TMessage _message)
        {
            // Writers and readers hold different locks, so the list itself is locked while it
            // changes.
            lock (dataList_)
            {
                dataList_.Add(_message);
            }
            // If the signal fails, the message stays in the list but the caller still gets -1.
            if (signal_dequeue_waiters() == -1)
                return -1;

            // The count includes the new message, so the first message on an empty queue returns
            // 1.
            return dataList_.Count;
        }
        #endregion



        #region
        // pre: none
        // post: no span value given so pass _span value of ACE_Time_Value::zero to
        //       de_queue(out TMessage& _firstItem, TimeSpan _span) and return the value
        public int de_queue(out TMessage _firstItem)
        {
            // TimeSpan.Zero here means wait without limit for a message, not return at once when
            // empty.
            return de_queue(out _firstItem, TimeSpan.Zero);
        }

        // pre: the queue state must not be DEACTIVATED
        // post: wait while the queue is empty, call de_queue_i function and write the
        //       first message in the queue to _firstItem
        public int de_queue(out TMessage _firstItem, TimeSpan _span)
        {
            int result = -1;
            // Every failure path leaves _firstItem null.
            _firstItem = null;

            // Readers are serialised the same way on their own lock, so at most one waits on
            // NotEmptyWaitHandle_.
            lock (this.deQueueLock_)
            {
                // If queue is deactivated, return with error
                if (state_ == QueueState.DEACTIVATED)
                {
                    return result;
                }

                // Wait while the queue is empty.
                if (wait_not_empty_cond(_span) == -1)
                    return result; // Failure occurred, return error.

                result = de_queue_i(out _firstItem);

            }

            return result;
        }


        // pre: none
        // post: removes the message at the head of the queue, writes it to _firstItem
        //       and returns 0
        private int de_queue_i(out TMessage _firstItem)
        {
            // wait_not_empty_cond returned 0, so the list holds at least one message and index 0
            // is the oldest.
            lock (dataList_)
            {
                _firstItem = dataList_[0];
                dataList_.RemoveAt(0);
            }

            if (signal_enqueue_waiters() == -1)
                return -1;
            return 0;
        }


        public bool is_empty_i()
        {
            return dataList_.Count == 0;
        }

        private int wait_not_full_cond(TimeSpan _span)
        {
            int result = 0;

            // same as _span = >ACE_Time_value::zero
            while (is_full_i())
            {
                bool isSucceeded = false;

                // If the handle is null, isSucceeded stays false and the wait reports -1 instead
                // of blocking.
                if (NotFullWaitHandle_ != null)
                {
                    // wait until message is dequeued
                    // wait forever
                    if (_span <= TimeSpan.Zero)
                        isSucceeded = NotFullWaitHandle_.WaitOne(Timeout.Infinite);
                    else // wait with timeout
                        isSucceeded = NotFullWaitHandle_.WaitOne(_span);
                }

                // A close or de_activate while waiting wakes the waiter, which then gives up.
                if (!isSucceeded || state_ == QueueState.DEACTIVATED)
                {
                    result = -1;
                    break;
                }
            }
            return result;
        }


        // pre: none        
        private int signal_enqueue_waiters()
        {
            if (NotFullWaitHandle_.Set() == false)
                return -1;
            return 0;
        }


        // pre: none
        // post: true if the queue holds maxSize_ messages, otherwise false
        private bool is_full_i()
        {
            // Since only en_queue_i adds and it runs only after this returns false, the count
            // never passes maxSize_ (1000).
            return dataList_.Count == maxSize_;
        }

        /// <summary>
        /// Protected virtual so a subclass can change how readers wait; it must return -1 on
        /// failure and 0 once the list is non-empty.
        /// </summary>
        protected virtual int wait_not_empty_cond(TimeSpan _span)
        {
            int result = 0;

            // same as _span = >ACE_Time_value::zero
            while (is_empty_i())
            {
                bool isSucceeded = false;
                if (NotEmptyWaitHandle_ != null)
                {
                    // wait forever
                    if (_span <= TimeSpan.Zero)
                        isSucceeded = NotEmptyWaitHandle_.WaitOne(Timeout.Infinite);
                    else
                        isSucceeded = NotEmptyWaitHandle_.WaitOne(_span);
                }

                // A close or de_activate while waiting wakes the waiter, which then gives up.
                if (!isSucceeded || state_ == QueueState.DEACTIVATED)
                {
                    result = -1;
                    break;
                }

            }
            return result;
        }
        #endregion



        // pre: none
        // post: the queue is deactivated and the previous state is returned
        public int de_activate()
        {
            int result = -1;

            lock (this)
            {
                result = de_activate_i();
            }

            return result;
        }

        private int de_activate_i()
        {
            QueueState prevState = state_;

            // Deactivating twice keeps DEACTIVATED, and the second call returns 2.
            if (state_ != QueueState.DEACTIVATED)
            {
                state_ = QueueState.DEACTIVATED;
                // Wakes a reader waiting on an empty queue and a writer waiting on a full one.
                signal_dequeue_waiters();
                signal_enqueue_waiters();
            }



            return ((int)prevState);

        }
    }
}
