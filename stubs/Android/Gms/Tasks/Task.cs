// Stand-in for Google Play services' Android.Gms.Tasks: the result of a Play services call and its
// listeners. The stand-in's calls complete at once and succeed; success listeners run on the main thread.
using AndroidStub;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    public class Task : Java.Lang.Object
    {
        internal Task()
        {
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            Phone.Post(() => listener.OnSuccess(null));
            return this;
        }

        /// <summary>A call that succeeded never calls its failure listeners.</summary>
        public Task AddOnFailureListener(IOnFailureListener listener) => this;
    }
}
