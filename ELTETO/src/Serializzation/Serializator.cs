/*
 * Holds one shared object, created on first request, that shows the serialisation window; each
 * OpenSerialization call closes the window it opened last, if there is one, and shows a new one.
 */
namespace ELTETO.Serializzation
{
    class Serializator
    {
        static Serializator instance = null;
        /// <summary>
        /// The window from the most recent call; it is null only before the first call.
        /// </summary>
        private SerializatorWindow myWindow;

        /// <summary>
        /// SINGLETON
        /// </summary>
        public static Serializator SharedSerializator()
        {
            if (instance == null) 
                instance = new Serializator();
            return instance;
        }

        public void OpenSerialization()
        {
            if (myWindow == null)
            {
                myWindow = new SerializatorWindow();
                myWindow.Show();
            }
            else
            {
                //Chiudo e apro la schermata aggiornata
                myWindow.Close();
                myWindow = new SerializatorWindow();
                myWindow.Show();
            }

        }

    }
}
