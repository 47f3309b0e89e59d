using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using DALNOVAN.Integration.Servicebus.Core;
using DALNOVAN.Integration.Servicebus.Extensions.Configuration;

namespace DALNOVAN.Integration.Servicebus.Extensions
{
    /// <summary>
    /// Abstract base class for implementing a request/response service operation.
    /// </summary>
    public abstract class RequestResponseHandlerExtensions : RequestResponseHandler
    {
        public char ExceptionDelimiter = '|';
        /// <summary>
        /// Read once when the type first loads. A missing config section makes the exception from
        /// Current surface as a TypeInitializationException on first use.
        /// </summary>
        private static string _connstr = ExtensionsSecurityConfiguration.Current.connStr;
        /// <summary>
        /// These instance fields carry state from the pre-logging step to the post-logging step of
        /// a single call. A second concurrent call on the same handler instance would share them.
        /// </summary>
        private Message _message = new Message();
        private MessageState _messageState = new MessageState();
        private Transaction _transaction = new Transaction();
        private Failure _failure = new Failure();

        /// <summary>
        /// HandleRequestResponse function that call inheriting function to LoggedRequestResponse
        /// </summary>
        /// <param name="message">The message to be handled</param>
        /// <returns>An instance of IMessageBase.</returns>
        public override IMessageBase HandleRequestResponse(object message)
        {
            //Store initial data if logging is set to do so
            try
            {

                // Reflection is used so any message type with a non-null MessageLogging property
                // gets logged, not only MessageBaseExtensions.
                if (message?.GetType().GetProperty("MessageLogging")?.GetValue(message) != null)
                {
                    MessageLogging mLogging = (MessageLogging)message.GetType().GetProperty("MessageLogging").GetValue(message);
                    string messageId = (string)message.GetType().GetProperty("MessageId").GetValue(message);
                    // A null RetryMessageId means first delivery: the message and an Active state
                    // with zero retries are stored. Otherwise the existing state is loaded so its
                    // RetryCount carries over.
                    if (null == mLogging.RetryMessageId)
                    {
                        _message.EncodedString = message.SerializeToString();
                        _message.MessageId = messageId;
                        _message.MessageName = mLogging.MessageName ?? "";
                        _message.OrganizationName = mLogging.OrganizationName ?? "";
                        _message.MessageType = mLogging.MessageType ?? "";
                        _message.ParentMessageName = mLogging.ParentMessageName ?? "";
                        _message.insertMessage(_connstr);

                        if (!mLogging.IgnoreState)
                        {
                            _messageState.MessageId = messageId;
                            _messageState.RetryCount = 0;
                            _messageState.State = "Active";
                            _messageState.insertMessageState(_connstr);
                        }
                        
                    }
                    else
                    {
                        _messageState.MessageId = mLogging.RetryMessageId;

                        // If no state row exists for the retry id, RetryCount stays 0 and State
                        // stays null on this instance.
                        _messageState.selectMessageState(_connstr);
                    }

                    // A new transaction row is written for every attempt, first or retry, and the
                    // outcome is added later by updateTransaction.
                    _transaction.TransactionId = Guid.NewGuid().ToString();
                    _transaction.MessageId = messageId;
                    // Stored as text with millisecond precision in local time, for example
                    // 2000-01-02 13:04:05.123.
                    _transaction.StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    _transaction.insertTransaction(_connstr);
                }
                
            }
            catch (Exception e)
            {
                // Logging failures are only written at Debug level, and the request is still
                // handled.
                Logger.Instance.Debug(string.Format("Unexpected Exception occurred inside Servicebus Extensions RequestResponseHandler: {0}", e.Message));
            }

            // If LoggedRequestResponse throws, its exception is kept, logged as a failure of this
            // attempt, and thrown again to the caller after the logging step has run.
            object ret = new object();
            Exception handlerError = null;
            try
            {
                //will call LoggedRequestResponse, a function inheriting from this class
                ret = LoggedRequestResponse(message);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e.Message);
                handlerError = e;
            }
            //calculate error and logging state and update logging accordingly
            try
            {
                // The post step runs even when the handler threw. Its exception then becomes the
                // attempt's one FailureDetail.
                if (message?.GetType().GetProperty("MessageLogging")?.GetValue(message) != null)
                {
                    MessageLogging mLogging = (MessageLogging)message.GetType().GetProperty("MessageLogging").GetValue(message);
                    
                    List<FailureDetail> faildetails = new List<FailureDetail>();

                    //This will get the FailureDetails in the return message
                    if (ret?.GetType().GetProperty("FailureDetails")?.GetValue(ret) != null)
                        faildetails = (List<FailureDetail>)ret.GetType().GetProperty("FailureDetails").GetValue(ret);
                    if (handlerError != null)
                        faildetails.Add(new FailureDetail { Reason = FailureReason.UnexpectedException, Details = handlerError.Message });
                    //Update Logging State
                    
                    if (null != faildetails && faildetails.Count > 0)
                    {
                        // Every reported detail becomes its own Failure row, linked by the
                        // TransactionId created above.
                        foreach (FailureDetail fd in faildetails)
                        {
                            Failure f = new Failure() {
                                TransactionId = _transaction.TransactionId,
                                FailureId = Guid.NewGuid().ToString(),
                                Reason = fd.Reason.ToString(),
                                Detail = fd.Details
                                };
                            f.insertFailure(_connstr);
                        }
                        
                        // The check uses the count before this attempt is added. For example, with
                        // MaxRetry 2, stored counts 0 and 1 stay Active, and the failure at count
                        // 2 sets Aborted and stores 3.
                        if (mLogging.MaxRetry != -1)
                        {
                            // On a first delivery RetryCount is 0, so MaxRetry 0 aborts on the
                            // very first failure.
                            if (_messageState.RetryCount >= mLogging.MaxRetry)
                                _messageState.State = "Aborted";
                        }

                        _messageState.RetryCount += 1;
                        _transaction.Result = "Failure";

                    }
                    else
                    {
                        _messageState.State = "Success";
                        _transaction.Result = "Success";
                    }
                    // With IgnoreState the in-memory state is still changed above but never
                    // written.
                    if (!mLogging.IgnoreState)
                    {
                        _messageState.updateMessageState(_connstr);
                    }
                    _transaction.EndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    _transaction.updateTransaction(_connstr);
                    

                }
                
            }
            catch (Exception e)
            {
                Logger.Instance.Debug(string.Format("Unexpected Exception occurred inside Servicebus Extensions RequestResponseHandler: {0}", e.Message));
            }
            if (handlerError != null)
                ExceptionDispatchInfo.Capture(handlerError).Throw();
            //will be same return from LoggedRequestResponse
            return (IMessageBase)ret;
        }

        /// <summary>
        /// An abstract function to be overridden in inheriting class that will log now that logic has been finished
        /// </summary>
        public abstract IMessageBase LoggedRequestResponse(object message);
    }
}
