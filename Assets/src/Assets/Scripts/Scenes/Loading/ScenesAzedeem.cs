/*
 * Names eleven scenes, Exit through Armory; Exit is value zero and the default.
 */
namespace Assets.Scripts.Scenes.Loading
{
    public enum ScenesAzedeem
    {
        Exit,
        Multiplayer,
        GlobalMap,
        Inventory,
        Collections,
        InventorySpells,
        Shop,
        CardCollection,
        MainMenu,
        Battle,
        Armory
    }
}
