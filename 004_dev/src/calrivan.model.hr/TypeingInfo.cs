/*
 * Holds three strings named for a typing answer, user info and timer info, each stored in a
 * private field and exposed through a plain get/set property with no checks or conversion.
 */
using calrivan.entity.framework;
using calrivan.tools;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.entity.hr;

namespace calrivan.model.hr
{
    public class TypeingInfo
    {
        private string userAnswer;
        private string userInfo;
        private string timerInfo;

        public string UserAnswer
        {
            get { return userAnswer; }
            set { userAnswer = value; }
        }

        public string UserInfo
        {
            get { return userInfo; }
            set { userInfo = value; }
        }

        public string TimerInfo
        {
            get { return timerInfo; }
            set { timerInfo = value; }
        }
    }
}
