/*
 * Pairs an Order with a Question and passes on their change events. A change of any property on
 * the order is raised as a change of this pair's Order property, and any change on the question as
 * a change of its Question property, so bindings to the pair refresh when either side changes.
 */
using System.ComponentModel;

namespace HyperMutus.Data {
    public class OrderQuestion : INotifyPropertyChanged {
        private readonly Order _order;
        public Order Order {
            get { return _order; }
        }

        private readonly Question _question;
        public Question Question {
            get { return _question; }
        }

        public OrderQuestion(Order order, Question question) {
            _order = order;
            _question = question;

            _order.PropertyChanged += (s, e) => { this.NotifyPropertyChanged("Order"); };
            _question.PropertyChanged += (s, e) => { this.NotifyPropertyChanged("Question"); };
        }

        /// <summary>
        /// Starts with an empty handler, so NotifyPropertyChanged can invoke the event without a
        /// null check even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => {};
        protected void NotifyPropertyChanged(string propertyName) {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    }
}
