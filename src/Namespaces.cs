// Namespaces of the product that the helpers import but take nothing from.
namespace BrateRex.Qx.Doc.Service { }
namespace BrateRex.Qx.Doc.Domain { }
namespace BrateRex.Qx.Safety.WorkFlow.Service { }
namespace BrateRex.Qx.Safety.WorkFlow.Domain { }
namespace BrateRex.EHS.Service { }
namespace BrateRex.EHS.Domain { }
namespace BrateRex.Qx.Outage.Service { }
namespace BrateRex.Qx.Outage.Domain { }
namespace BrateRex.Qx.Workflow.Access { }
