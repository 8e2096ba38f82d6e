// Framework namespaces the game's files import without using anything from them.
namespace Obnotia.Base { }
namespace Obnotia.Events { }
namespace Obnotia.Xml { }
namespace Obnotia.UniSWF { }
namespace Obnotia.Msg { }
