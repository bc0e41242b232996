' Stand-in data file of the CAD installation (stubs/): the annotation types that the feature tree
' reads by name, with the type numbers that the stand-in's documents give (annotation=owner|type).
Public Enum swAnnotationType_e
	swCThread = 1
	swDatumTag = 2
	swDatumTargetSym = 3
	swDisplayDimension = 4
	swGTol = 5
	swNote = 6
	swSFSymbol = 7
	swWeldSymbol = 8
	swCustomSymbol = 9
	swDowelSym = 10
	swLeader = 11
	swBlock = 12
	swCenterMarkSym = 13
	swTableAnnotation = 14
	swCenterLine = 15
	swDatumOrigin = 16
	swWeldBeadSymbol = 17
	swRevisionCloud = 18
End Enum
