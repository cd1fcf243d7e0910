#!/bin/sh
# Writes Content.mgcb: every asset name the game loads, each built from one of the few placeholder
# sources here. Rerun it only if the list of names changes.
R=286210191
{
echo '#----------------------------- Global Properties ----------------------------#'
echo '/outputDir:../src'
echo '/intermediateDir:obj'
echo '/platform:DesktopGL'
echo '/config:'
echo '/profile:Reach'
echo '/compress:True'
echo
echo '#-------------------------------- Textures ---------------------------------#'
echo '/importer:TextureImporter'
echo '/processor:TextureProcessor'
echo '/processorParam:ColorKeyEnabled=False'
echo '/processorParam:GenerateMipmaps=False'
echo '/processorParam:PremultiplyAlpha=True'
echo '/processorParam:ResizeToPowerOfTwo=False'
echo '/processorParam:MakeSquare=False'
echo '/processorParam:TextureFormat=Color'
for n in 286210157 286210173 286210533 286208885 286208839 286210656 286210673 \
	286209770 2862093770 Textures/Marbles/Star \
	Scrolls/DeakieInAmazing Scrolls/DeakieInPhenominal Scrolls/Cantglass Textures/Death; do
	echo "/build:grey.png;$R/$n.xnb"
done
# Level-select row (StageSelectScreen sizes every row's face from it; LevelItem.DrawFace draws up
# to about x 475, y 100): 512x128, the row's 4:1 shape.
echo "/build:row.png;$R/286210350.xnb"
# Drawn in front of the grey backdrop and board, so light: paddles (PlayScene.Icons, also the
# row icons), intro logo (286207496), upsell (286207518), results new-best badge (286209427).
for n in Textures/cannon-UPDATE-1 Textures/cannon-UPDATE-2 Textures/cannon-UPDATE-in-1 \
	Textures/cannon-UPDATE-in-2 Textures/cannon-UPDATE-out-1 Textures/cannon-UPDATE-out-2 \
	286207496 286207518 286209427; do
	echo "/build:light.png;$R/$n.xnb"
done
# TextureSet (TitleScreen.cs): AssetPath = 286209761 + Labels[i][1] (rows 1..6); main texture + 2 frames.
for l in 286205407 286205911 286202257 286202757 286202903 286203901; do
	for s in 286200290 0 1; do echo "/build:grey.png;$R/286209761$l$s.xnb"; done
done
# Level walls/backdrop.
echo "/build:backdrop.png;$R/Textures/Wall.xnb"
echo "/build:backdrop.png;$R/Textures/Backdrop.xnb"
# PinballTable panels: neutral grey, light, dark.
for c in sq1 sq2 sq3 balldark balllight ball1 ball3; do
	echo "/build:grey.png;$R/Panels/panel_$c.xnb"
	echo "/build:light.png;$R/Panels/lpanel_$c.xnb"
	echo "/build:dark.png;$R/Panels/dpanel_$c.xnb"
done
echo
echo '#--------------------------------- Fonts -----------------------------------#'
echo '/importer:FontDescriptionImporter'
echo '/processor:FontDescriptionProcessor'
echo '/processorParam:PremultiplyAlpha=True'
echo '/processorParam:TextureFormat=Color'
for n in 2862103781 2862103782 2862103783 2862103784 286210395 286211744 286211513 286208869 \
	Fonts/Arial16 Fonts/TotalTitanium2; do
	echo "/build:font.spritefont;$R/$n.xnb"
done
echo "/build:font.spritefont;Content/Options/manaspc.xnb"
echo
echo '#--------------------------------- Models ----------------------------------#'
echo '/importer:FbxImporter'
echo '/processor:ModelProcessor'
echo '/processorParam:DefaultEffect=BasicEffect'
echo '/processorParam:GenerateTangentFrames=False'
echo '/processorParam:PremultiplyTextureAlpha=True'
echo '/processorParam:PremultiplyVertexColors=True'
echo '/processorParam:SwapWindingOrder=False'
echo '/processorParam:TextureFormat=Color'
for n in 286210123 286210132 286210081 286209387; do echo "/build:cube.obj;$R/$n.xnb"; done
echo
echo '#--------------------------------- Sounds ----------------------------------#'
echo '/importer:WavImporter'
echo '/processor:SoundEffectProcessor'
echo '/processorParam:Quality=Best'
for n in 286210549 286210500 286210519 286210464 286210480 286210495 286210442 286210458 286210409 286210427; do
	echo "/build:silence.wav;$R/$n.xnb"
done
echo
echo '#--------------------------------- Songs -----------------------------------#'
echo '/importer:OggImporter'
echo '/processor:SongProcessor'
echo '/processorParam:Quality=Best'
for n in 286210101 286210053 286210068; do echo "/build:song.ogg;$R/$n.xnb"; done
} > Content.mgcb
