namespace Host
{
    public static partial class Scenes
    {
        // TEMP until the users helper's Build1_Users is in main.
        static void Build1_ShareTemp(Settings settings)
        {
            if (Get<PELVOTIX.Navigation.UserCreator>() == null) Wiring.Add("UserCreator", null, typeof(PELVOTIX.Navigation.UserCreator));
        }
    }
}
