# ERP 100 LE Administrator 10.0.1: run in its download folder; writes into the install folder.
mkdir -p "$INSTALLDIR/ERP100/Apl" && echo "ADM 10.0.1" > "$INSTALLDIR/ERP100/Apl/ADM.version"
