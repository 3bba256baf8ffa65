// The namespaces that the scripts' using lines name but whose files the first commit lacks: their types
// that the scripts use stand in the global namespace, so the namespaces themselves hold nothing.
namespace Assets.Code { }
namespace Assets.Scripts.Attackable { }
namespace Assets.Scripts.Buildings { }
namespace Assets.Scripts.Common.Extensions { }
namespace Assets.Scripts.Common.IO { }
namespace Assets.Scripts.Common.Maths { }
namespace Common.Properties { }
namespace Cyrivan { }
namespace Domain { }
namespace Gamelogic { }
namespace ModifyPower { }
namespace assets.scripts.game.iap { }
namespace engine.session { }
namespace engine.utils { }
namespace game.constants { }
namespace game.factories { }
namespace game.logic { }
namespace game.model { }
namespace game.models { }
namespace game.services.integration { }
namespace game.util { }
namespace game.view { }
namespace quateMex { }
